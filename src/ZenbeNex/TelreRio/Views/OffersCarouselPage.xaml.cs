using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Represents the page, that displays the promotional offers with its related bonus card.
    /// </summary>
    /// <seealso cref="ZenbeNex.TelreRio.Controls.AppContentPage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OffersCarouselPage : AppContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OffersCarouselPage" /> class.
        /// </summary>
        /// <param name="contextItem">The offer context item.</param>
        public OffersCarouselPage((long OfferId, long CardId) contextItem)
            : base("offers_carousel", contextItem, null)
        {
            // Builds the lazy carousel view declared in XAML before any binding context exists.
            InitializeComponent();
            // The model is set only after the XAML is built, so the compiled Title binding and the
            // lazy carousel resolve against it; it gets the same offer and card pair the base page
            // receives.
            BindingContext = new OffersCarouselPageModel(contextItem);
        }
    }
}
