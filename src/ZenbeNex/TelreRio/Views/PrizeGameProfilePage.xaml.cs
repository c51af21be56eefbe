/*
 * Shows a prize game's profile, titled from a page model built around the supplied view model. The
 * lower section is loaded lazily, and its view model is created only when that section starts
 * loading. Cleanup detaches the loading handler and disposes the lazy host.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing;
using Rg.Plugins.Popup.Extensions;

using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrizeGameProfilePage : AppContentPage
    {
        private readonly PrizeGameProfilePageModel _pageModel;

        public PrizeGameProfilePage(PrizeGameViewModel prizeGameViewModel) : base("prize_game_profile", prizeGameViewModel)
        {
            this.InitializeComponent();

            // The field and the page bindings share one page model instance.
            this.BindingContext = _pageModel = new PrizeGameProfilePageModel(prizeGameViewModel);
            this.Title = _pageModel.PrizeGame.Title;
            lazyHost.ContentLoading += LazyHost_ContentLoading;
        }

        void LazyHost_ContentLoading(object sender, EventArgs e)
        {
            // Reuses an existing profile view model if content loading fires again.
            if (!(lazyHost.BindingContext is PrizeGameProfileViewModel))
            {
                lazyHost.BindingContext = new PrizeGameProfileViewModel(_pageModel.PrizeGame);
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();

            if (lazyHost != null)
            {
                // Unsubscribing drops the host's event reference back to this page before
                // disposal.
                lazyHost.ContentLoading -= LazyHost_ContentLoading;
                lazyHost.Dispose();
            }
        }
    }
}
