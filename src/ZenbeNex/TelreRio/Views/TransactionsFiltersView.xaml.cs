/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionsFiltersView : ContentView
    {
        public TransactionsFiltersView()
        {
            // Creates the XAML-declared children; named elements stay null until this call
            // returns.
            InitializeComponent();
        }
    }
}
