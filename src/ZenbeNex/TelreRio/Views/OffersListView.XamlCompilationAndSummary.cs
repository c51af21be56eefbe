using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Utilities;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Views.TopLevel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Represents an offers view that lists offers in a collection view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OffersListView : AppContentView
    {

    }
}
