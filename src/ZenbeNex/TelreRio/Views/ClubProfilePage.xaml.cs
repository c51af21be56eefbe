/*
 * Shows a club's profile, building the page model from the given club view model and creating the
 * profile view model only when the lazy host starts loading its content, then detaching and
 * disposing that host on cleanup.
 */
using System;
using ZenbeNex.TelreRio.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ClubProfilePage : Controls.AppContentPage
    {
        private readonly ClubProfilePageModel _pageModel;

        public ClubProfilePage( ClubViewModel clubViewModel ) : base( "club_profile", clubViewModel, null )
        {
            InitializeComponent();

            // The page model is kept in a field because the lazy-loading handler later reads its
            // Club.
            BindingContext = _pageModel = new ClubProfilePageModel( clubViewModel );

            Title = _pageModel.Club.Title;

            lazyHost.ContentLoading += LazyHost_ContentLoading;
        }

        private void LazyHost_ContentLoading( object sender, EventArgs e )
        {
            // Creates the profile view model only once, so repeated ContentLoading events reuse it
            // instead of replacing it.
            if( lazyHost.BindingContext is ClubProfileViewModel == false )
                lazyHost.BindingContext = new ClubProfileViewModel( _pageModel.Club );
        }

        #region Cleanup

        protected override void Cleanup()
        {
            base.Cleanup();

            if( lazyHost != null )
            {
                // Unsubscribing before disposal stops the host from holding this page through the
                // handler.
                lazyHost.ContentLoading -= LazyHost_ContentLoading;
                lazyHost.Dispose();
            }
        }

        #endregion
    }
}
