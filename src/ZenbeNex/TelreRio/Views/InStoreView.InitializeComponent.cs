/*
 * Builds the view's layout in code: a looping, transparent carousel bound to view-model members is
 * placed as the bottom content of a nested view inside a grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Interfaces;
using ZenbeNex.TelreRio.Helpers.Converters;

namespace ZenbeNex.TelreRio.Views
{
    public partial class InStoreView : AppContentView
    {
        /// <summary>
        /// The two-way CurrentItem binding lets swipes update the view model and lets view-model
        /// changes move the carousel.
        /// </summary>
        private void InitializeComponent()
        {
            inStoreCarouselView = new CarouselView
            {
                Loop = true,
                BackgroundColor = Color.Transparent
            };
            inStoreCarouselView.SetBinding(CarouselView.CurrentItemProperty, nameof(InStoreViewModel.CurrentItem), BindingMode.TwoWay);
            inStoreCarouselView.SetBinding(CarouselView.CurrentItemChangedCommandProperty, nameof(InStoreViewModel.CurrentItemChangedCommand));
            inStoreCarouselView.SetBinding(ItemsView.ItemsSourceProperty, nameof(InStoreViewModel.Items));

            inStoreView = new AppContentView
            {
                BottomContent = inStoreCarouselView
            };

            var rootGrid = new Grid();
            rootGrid.Children.Add(inStoreView);
            Content = rootGrid;
        }
    }
}
