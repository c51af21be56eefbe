/*
 * Builds a page model from the club, titles the page with the club's title, and creates a
 * ClubDeactivationViewModel only once the lazy host starts loading its content. Cleanup detaches
 * that handler and disposes the host.
 */
using Rg.Plugins.Popup.Services;
using System;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubDeactivationPage : AppContentPage
    {
        private readonly ClubDeactivationPageModel _pageModel;

        public ClubDeactivationPage(ClubViewModel clubViewModel)
            : base("club_deactivation", clubViewModel)
        {
            InitializeComponent();

            BindingContext = _pageModel = new ClubDeactivationPageModel(clubViewModel);
            Title = $"Iščlanjenje: {clubViewModel.Title}";

            lazyHost.ContentLoading += LazyHost_ContentLoading;
        }

        private void LazyHost_ContentLoading(object sender, EventArgs e)
        {
            // A view model is created only when the host lacks one, so later ContentLoading events
            // reuse the first instance.
            if (lazyHost.BindingContext is ClubDeactivationViewModel == false)
            {
                lazyHost.BindingContext = new ClubDeactivationViewModel(_pageModel.Club);
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();

            if (lazyHost != null)
            {
                // Unsubscribing before disposal keeps the host from calling back into this page.
                lazyHost.ContentLoading -= LazyHost_ContentLoading;
                lazyHost.Dispose();
            }
        }
    }
}
