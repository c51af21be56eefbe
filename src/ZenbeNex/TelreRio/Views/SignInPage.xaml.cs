/*
 * Sign-in page built from compiled XAML; it passes the string "signin" and two nulls to the base
 * page constructor.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class SignInPage : AppContentPage
    {
        public SignInPage() : base("signin", null, null)
		{
			// Creates the controls declared in the XAML so they exist before the page appears.
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            // Adds nothing of its own; appearing behaves as the base page defines.
            base.OnAppearing();
        }
    }
}
