using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Converters.TypeConverters;
using Rg.Plugins.Popup.Enums;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Represents a popup page displaying the filters layout, available from list view of promo offers.
    /// </summary>
    /// <seealso cref="ZenbeNex.TelreRio.Controls.AppPopupPage" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OffersFiltersPopupPage : AppPopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OffersFiltersPopupPage" /> class.
        /// </summary>
        public OffersFiltersPopupPage() => InitializeComponent();
    }
}
