/*
 * Reusable Xamarin.Forms content view whose layout comes from XAML compiled at build time, with no
 * code-behind logic.
 */
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeesAccountBalanceView : ContentView
    {
        public EmployeesAccountBalanceView()
        {
            // Loads the compiled XAML; named child elements stay unset until this call returns.
            InitializeComponent();
        }
    }
}
