using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using MonkeyCache.FileStore;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio
{
    public sealed partial class App : Xamarin.Forms.Application
    {
        #region Properties

        /// <summary>
        /// Set true on start and resume and false on sleep; read elsewhere to tell whether the app
        /// is visible.
        /// </summary>
        public static bool IsInForeground { get; private set; }

        #endregion

        #region Constructors

        public App()
        {
            InitializeComponent();

            // Must run before any VersionTracking property is read, including CurrentVersion and
            // CurrentBuild below.
            VersionTracking.Track();

            ConfigureDeviceFlags();
            // The cache application id and codebooks are set before the main page is built, so
            // pages can read cached data.
            InitializeLocalStorage();

            FirebaseMessagingHelper.Initialize();

            // Restoring the member decides the root: a restored member goes straight in, otherwise
            // sign-in is shown.
            MainPage = InitializeMainPage();

            // Not awaited because a constructor cannot await; failures are handled inside
            // TrySendAppUpgradedEvent.
            HandleAppUpgradedEventAsync();

            // The returned array is discarded; the call only keeps these types referenced.
            LinkerPreserve();
        }

        #endregion

        #region Methods

        #region Initialization

        private void ConfigureDeviceFlags()
        {
            Device.SetFlags(new[] { "IndicatorView_Experimental" });
        }

        private void InitializeLocalStorage()
        {
            // Lower-cased id, so the cache folder name is "miriro".
            Barrel.ApplicationId = "MiriRo".ToLower();
            CodebookStore.Initialize();
        }

        private Page InitializeMainPage()
        {
            if (AuthenticationContext.TryRestoreAuthenticatedMember())
            {
                return new MemberRoot();
            }

            // No transition, so sign-in appears without an animation at launch.
            return new AppNavigationPage(new SignInPage())
            {
                Transition = AppNavigationPage.TransitionType.None
            };
        }

        /// <summary>
        /// async void wrapper so the constructor can start the upgrade report without awaiting it.
        /// </summary>
        private async void HandleAppUpgradedEventAsync()
        {
            await TrySendAppUpgradedEvent();
        }

        public static async Task TrySendAppUpgradedEvent()
        {
            if (!AuthenticationContext.IsAuthenticated)
            {
                return;
            }

            if (!ConnectivityHelper.HasInternetAccess)
            {
                return;
            }

            try
            {
                string storedVersion = Preferences.Get("app_version", string.Empty);
                // Version and build are joined, so a new build of the same version also counts as
                // an upgrade, e.g. "2.1.45".
                string currentVersion = $"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}";

                // On first run the stored value is empty, so a signed-in member on first run is
                // always reported once.
                if (storedVersion != currentVersion)
                {
                    await DependencyServiceHelper.MobileServicesClient.SetVersionUpgradeAsync();

                    // Stored only after the service call succeeds; a failure leaves the old value
                    // so the next attempt reports again.
                    Preferences.Set("app_version", currentVersion);
                }
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
        }

        #endregion

        #region Application Events

        /// <summary>
        ///     Occurs when another application passes a URI to this app.
        ///     For example, this can occur when someone clicks on a link to this app
        ///     in Safari or the email application.
        /// </summary>
        /// <param name="uri">The URI passed by the application that invokes this app. </param>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            if (!AuthenticationContext.IsAuthenticated)
            {
                return;
            }

            if (!ConnectivityHelper.HasInternetAccess)
            {
                return;
            }

            // Every named query key and value is passed to the navigation helper unchanged; the
            // path part of the link is not used.
            NameValueCollection queryData = HttpUtility.ParseQueryString(uri.Query);

            // A key that appears more than once keeps its values joined by commas, as
            // NameValueCollection returns them. Parameters with no equals sign come under a null
            // key, which names no screen value and is left out.
            await NavigationHelper.GoToScreenAsync(queryData.AllKeys.Where(key => key != null).ToDictionary(key => key, key => (object)queryData[key]));
        }

        /// <summary>
        ///     Enables an application to do final preparations immediately before it enters the Running state.
        ///     Use the OnStart method to:
        ///     Set an initial application state -or-
        ///     Synchronize the UI on startup based on a persisted state from a previous execution.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            IsInForeground = true;

            // When the refresh succeeds the token and notification status are not sent here.
            bool isTokenRefreshed = await FirebaseMessagingHelper.TryRefreshToken();

            if (!isTokenRefreshed)
            {
                await FirebaseMessagingHelper.TrySendFirebaseToken();
                await FirebaseMessagingHelper.TrySendNotificationsStatus();
            }
        }

        /// <summary>
        ///     Enables the application to do final preparations immediately before it enters the Not Running state.
        ///     Use the OnSleep method to:
        ///     Prepare for an indeterminate amount of time during which the application will not be operational.
        ///     Persist application state that you expect will not change between application runs.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();

            IsInForeground = false;
        }

        /// <summary>
        ///     Enables an application to do final preparations immediately before it enters the Running state for the first time
        ///     after it enters the Suspended state.
        ///     Use the OnResume method to:
        ///     Recover that transient state.
        ///     Resume any application tasks that were in progress when the application was suspended.
        ///     Reinitialize the UI.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            IsInForeground = true;

            // The pass is acquired only when the main navigation is at its root page.
            if (NavigationHelper.MainNavigation.NavigationStack.Count <= 1)
            {
                try
                {
                    // Failures are handled here so the token refresh below still runs.
                    await NaggingHelper.AcquirePass(true);
                }
                catch (Exception e)
                {
                    await ExceptionHelper.TryHandleAsync(e);
                }
            }

            bool isTokenRefreshed = await FirebaseMessagingHelper.TryRefreshToken();

            if (!isTokenRefreshed)
            {
                await FirebaseMessagingHelper.TrySendFirebaseToken();
                await FirebaseMessagingHelper.TrySendNotificationsStatus();
            }

            // Runs on every resume so codebooks are initialized again after the app was suspended.
            CodebookStore.Initialize();
        }

        #endregion

        /// <summary>
        ///     Hooks the linker preserve methods.
        /// </summary>
        private static Type[] LinkerPreserve()
        {
            return new Type[]
            {
                //ValueType
                typeof(ValueType),

                //Data
                typeof(System.Data.DataSet),
                typeof(System.Data.SqlTypes.SqlBinary),

                //Serialization
                typeof(System.Xml.Serialization.IXmlSerializable)
            };
        }
        #endregion
    }

    public class AppMaterialVisual : IVisual
    {
    }
}
