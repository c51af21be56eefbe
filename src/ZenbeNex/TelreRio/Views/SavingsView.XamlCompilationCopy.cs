using MonkeyCache;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Converters;
using ZenbeNex.TelreRio.DataServices;
using ZenbeNex.TelreRio.Entities;
using ZenbeNex.TelreRio.Utils;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Resources;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavingsView : AppContentView
    {

    }
}
