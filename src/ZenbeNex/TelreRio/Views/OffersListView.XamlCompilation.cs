using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OffersListView : AppContentView
    {
    }
}
