/*
 * Shows a donation page titled from the given item view model, creating its DonationViewModel only
 * when lazyHost raises ContentLoading, and releasing lazyHost in Cleanup.
 */
using System;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DonationPage
    {
        private readonly DonationItemViewModel _donationItemViewModel;

        public DonationPage(DonationItemViewModel donationItemViewModel) : base("donation", null, null)
        {
            InitializeComponent();

            _donationItemViewModel = donationItemViewModel;
            // The title is read once here, so later changes on the item view model do not update
            // it.
            Title = _donationItemViewModel.Title;

            lazyHost.ContentLoading += LazyHost_ContentLoading;
        }

        private void LazyHost_ContentLoading(object sender, EventArgs e)
        {
            // An existing DonationViewModel is kept across repeated loads, but any other binding
            // context is replaced.
            if (lazyHost.BindingContext is DonationViewModel == false)
            {
                // we don't need a new ViewModel if the ViewModel already exists
                lazyHost.BindingContext = new DonationViewModel(_donationItemViewModel);
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();

            if (lazyHost != null)
            {
                // The handler is detached before lazyHost is disposed so that the page stops
                // receiving its events.
                lazyHost.ContentLoading -= LazyHost_ContentLoading;
                lazyHost.Dispose();
            }
        }
    }
}
