using ZenbeNex.TelreRio.ViewModels;

using System.Net.Http;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersCarouselView : ContentView
    {
    }
}
