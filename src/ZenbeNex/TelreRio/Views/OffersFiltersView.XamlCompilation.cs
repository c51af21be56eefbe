using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersFiltersView : ContentView
    {
        #region Properties

        #endregion
    }
}
