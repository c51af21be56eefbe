/*
 * Builds a DonationViewModel from a XAML resource at construction, then initializes it each time
 * the view appears, before the base appearing logic runs.
 */
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class DonationView : Controls.AppContentView
    {
        public DonationView()
        {
            InitializeComponent();

            // The resource dictionary is filled by InitializeComponent, so this lookup must come
            // after that call.
            BindingContext = new DonationViewModel(Resources["DonationNavigationParameter"]);
        }

        protected override void OnAppearing()
        {
            ((DonationViewModel)BindingContext).Initialize();

            base.OnAppearing();
        }
    }
}
