/*
 * Constructs a content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersCarouselView : ContentView
    {
        public OffersCarouselView()
        {
            // Builds the XAML tree; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
