/*
 * Code-behind for a popup page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInHistoryPopupPage : Controls.AppPopupPage
    {
        public SignInHistoryPopupPage()
        {
            // Builds the XAML-declared content, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
