/*
 * Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : AppContentPage
    {
        public ProfilePage() : base("profile", null, null)
        {
            // Builds the XAML-declared controls, so they are unavailable before this call.
            InitializeComponent();
        }
    }
}
