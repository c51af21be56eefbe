/*
 * Page for changing a password; each time it appears, it sets up its page model from the page's
 * back-button setting and from whether the app's main page is already a MemberRoot.
 */
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : Controls.AppContentPage
    {
        public ChangePasswordPage()
           : base("change_password")
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The pattern match skips setup when the binding context is null or of another type.
            if (BindingContext is ChangePasswordPageModel pageModel)
            {
                pageModel.IsNagging = DisablePhysicalBackButton;
                // True only when the main page is not a MemberRoot.
                pageModel.GoToMemberRootOnFinish = !(Application.Current.MainPage is MemberRoot);
            }
        }

    }
}
