/*
 * Constructs this Xamarin.Forms view from XAML compiled at build time.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class TransactionsListView
    {
        public TransactionsListView()
        {
            // Builds the XAML elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
