/*
 * Declares a XAML-compiled page whose constructor passes "home" and two nulls to its base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class HomePage : Controls.AppContentPage
    {
        public HomePage() : base("home", null, null)
        {
            // Builds the controls declared in the page's XAML, which are compiled into the
            // assembly.
            InitializeComponent();
        }
    }
}
