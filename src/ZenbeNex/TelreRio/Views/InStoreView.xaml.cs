/*
 * Fills the carousel's template selector in code and, each time the parent page appears, scrolls
 * back to the first item and runs the view model's initialize command.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
namespace ZenbeNex.TelreRio.Views
{
    public partial class InStoreView : AppContentView
    {
        public InStoreView()
        {
            InitializeComponent();

            // The member card comes first in Items, then the saved coupons.
            var itemTemplateSelector = (OfferItemDataTemplateSelector)Resources["ItemTemplateSelector"];
            // The selector's Unknown slot gets the member card view, which CreateMemberCardView
            // builds afresh for each item.
            itemTemplateSelector.Unknown = new DataTemplate(CreateMemberCardView);
            itemTemplateSelector.Coupon = CreateOfferTemplate();
        }

        protected override void OnParentPageAppearing(Page parentPage)
        {
            base.OnParentPageAppearing(parentPage);
            // Index 0 is the member card, and jumping there without animation resets the carousel
            // before it is seen.
            inStoreCarouselView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, false);

            if (inStoreCarouselView.BindingContext is InStoreViewModel vm)
            {
                vm.InitializeCommand.Execute(null);
            }
        }
    }
}
