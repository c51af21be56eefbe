/*
 * Central navigation for the app: it switches the main page between the member shell and the
 * sign-in stack, pushes ordinary, modal and popup pages, maps route strings to new page instances,
 * and shows loading, alert, confirm and toast popups. Every push reads the current navigation
 * target through MainNavigationPage, so it follows whichever of a MasterDetailPage or a
 * NavigationPage is installed as Application.Current.MainPage. Each push also records a start
 * timestamp that FinishTransition later uses to wait out the remaining transition time.
 * GoToScreenAsync turns a payload keyed by screenId and screenParam into a route through
 * _screenRoutes and then calls GoToRouteAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using TransitionType = ZenbeNex.TelreRio.Controls.AppNavigationPage.TransitionType;

namespace ZenbeNex.TelreRio.Helpers {
    public static class NavigationHelper {
        private const bool             ANIMATE_DEFAULT    = false;
        private const TransitionType   TRANSITION_DEFAULT = TransitionType.None;
        private const string           SCREEN_ID_KEY      = "screenId";
        private const string           SCREEN_PARAM_KEY   = "screenParam";
        /// <summary>
        /// Routes that GoToScreenAsync opens only when the current member's codebook menu holds a
        /// matching item. Other routes from the screen table are opened without that check.
        /// </summary>
        private static readonly string[] DYNAMIC_ROUTES = new string[] { "donations", "prize_games", "html_content" };
        private static readonly CodebookStore _codebookStore = CodebookStore.Instance;
        /// <summary>
        /// Maps a numeric screen id to a route name and a fixed route parameter. A null parameter
        /// means GoToScreenAsync takes the parameter from the payload's screenParam entry instead.
        /// Ids 2, 20 and 42 all open "offers", with fixed parameters 2, 1 and 3.
        /// </summary>
        private static readonly IDictionary<int, (string, object)> _screenRoutes = new Dictionary<int, (string, object)> {
            { 60, ("home",              null) }, // Pocetna
            {  8, ("in_store",          null) }, // U trgovini
            {  9, ("savings",           null) }, // Moje usteda
            {  1, ("account",           null) }, // Podaci o Clanstvu
            {  2, ("offers",               2) }, // Akcijske ponudeCarousel
            { 20, ("offers",               1) }, // Ponude - kataloske
            { 42, ("offers",               3) }, // Ponude - personalizirane
            { 30, ("clubs",             null) }, // Clubovi prijatelja
            {  3, ("donations",         null) }, // Donacije
            {  4, ("family",            null) }, // Skupi bodove - mobilnim
            { 41, ("profile",           null) }, // Promjena podataka
            {  5, ("communication",     null) }, // Komunikacija
            {  7, ("change_password",   null) }, // Izmjena osobne madlice
            { 63, ("html_content",      null) }, // Proizvoljni HTML sadrzaj
            { 64, ("prize_games",       null) }, // Nagradne igre
            { 65, ("administration",    null) }, // Administracija
            { 66, ("account_suspend",   null) }, // Obavijest o suspenziji računa
        };

        /// <summary>
        /// Both accessors use a type test, so each yields null when the main page is of the other
        /// kind or is not set.
        /// </summary>
        private static MasterDetailPage     MasterDetail    => Application.Current.MainPage as MasterDetailPage;
        private static NavigationPage       RootPage        => Application.Current.MainPage as NavigationPage;
        /// <summary>
        /// On a MemberRoot, EnsureNavigableDetail runs before Detail is read. The detail page is
        /// preferred, and the app falls back to a NavigationPage main page. The result is null when
        /// neither applies.
        /// </summary>
        private static Page                 MainNavigationPage {
            get {
                if (MasterDetail is MemberRoot memberRoot)
                    memberRoot.EnsureNavigableDetail();
                return MasterDetail?.Detail ?? RootPage;
            }
        }

        /// <summary>
        /// Null whenever MainNavigationPage is null, so pushes through it fail when the main page
        /// is neither a MasterDetailPage nor a NavigationPage.
        /// </summary>
        public static INavigation                   MainNavigation      => MainNavigationPage?.Navigation;
        public static Rg.Plugins.Popup.Contracts.IPopupNavigation   PopupNavigation    => Rg.Plugins.Popup.Services.PopupNavigation.Instance;
        /// <summary>
        /// Returns true only when this call opened the flyout. A missing MasterDetailPage gives
        /// false, because null compared with false is not equal.
        /// </summary>
        public static bool                          TryShowFlyout()      {
            if (MasterDetail?.IsPresented == false) {
                MasterDetail.IsPresented = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Mirrors TryShowFlyout. The page-push methods use its true result to decide whether to
        /// wait for the flyout to close.
        /// </summary>
        public static bool                          TryHideFlyout()      {
            if (MasterDetail?.IsPresented == true) {
                MasterDetail.IsPresented = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The loading popup is removed before the main page is replaced, so the spinner does not
        /// stay over the new member shell.
        /// </summary>
        public static async Task GoToMemberRoot() {
            await HideLoadingDialog(animated: true);

            Application.Current.MainPage = new MemberRoot();
        }

        /// <summary>
        /// With confirmation, sign-out runs only inside the confirm dialog's callback and only when
        /// the user accepts. Without it, the member is cleared at once with a false argument and no
        /// analytics event is sent.
        /// </summary>
        public static async Task GoToGuestRoot(bool confirmation = true) {
            if (confirmation) {
                await ShowConfirmDialog("Odjava", "Jeste li sigurni da se želite odjaviti?", async (confirmed) => {
                    if (confirmed) {
                        AnalyticsHelper.TrySendEvent("user", "sign_out");

                        await AuthenticationContext.ClearAuthenticatedMember(true);

                        await HideLoadingDialog(animated: true);

                        // The transition is set to None, so the new sign-in stack appears without
                        // an animated push.
                        Application.Current.MainPage = new AppNavigationPage(new SignInPage()) { Transition = AppNavigationPage.TransitionType.None };
                    }
                }, confirmButtonText: "Odjavi me", cancelButtonText: "Odustani");
            } else {
                await AuthenticationContext.ClearAuthenticatedMember(false);

                await HideLoadingDialog(animated: true);

                Application.Current.MainPage = new AppNavigationPage(new SignInPage()) { Transition = AppNavigationPage.TransitionType.None };
            }
        }

        /// <summary>
        /// Replaces the flyout's detail page instead of pushing onto it. It does nothing when there
        /// is no MasterDetailPage, and the animated flag is not used here.
        /// </summary>
        private static void GoToDetail(Page page, bool animated = ANIMATE_DEFAULT, TransitionType transition = TRANSITION_DEFAULT) {
            if (MasterDetail == null) return;

            // The swap is queued on the main thread, so Detail may change after this method has
            // returned.
            MainThread.BeginInvokeOnMainThread(SetDetail);

            void SetDetail() {
                // A page that is already a NavigationPage is used as is. Any other page is wrapped
                // in a new AppNavigationPage carrying the requested transition.
                MasterDetail.Detail = page is NavigationPage ? page : new AppNavigationPage(page) {
                    Transition  =   transition,
                };
            }
        }

        /// <summary>
        /// On Android, if the flyout was open, the push waits FLYOUT_DURATION after closing it. On
        /// other platforms the flyout closes and the push follows at once.
        /// </summary>
        public static async Task GoToPageAsync(Page page, bool animated = ANIMATE_DEFAULT, TransitionType transition = TRANSITION_DEFAULT) {
            if( TryHideFlyout() && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ) {
                await Task.Delay(AppConstants.FLYOUT_DURATION); // give Xamarin.Forms flyout a chance to hide before changing the detail page
            }

            // Start timestamp in ticks, read by FinishTransition to compute how much of the
            // transition is still left.
            _transitionStartedStamp = System.DateTime.Now.Ticks;

            // A page that cannot stack replaces the detail page with no transition instead of
            // being pushed.
            if (!PageCanStack(page)) {
                GoToDetail(page, animated, transition: TransitionType.None); // animated transition only for push/pop operations
                return;
            }

            // The transition goes on both the current navigation page and an incoming navigation
            // page, so the animation of this push matches on both sides.
            if (MainNavigationPage is AppNavigationPage navPage) {
                navPage.Transition  =   transition;
            }
            if (page is AppNavigationPage newNavPage) {
                newNavPage.Transition   =    transition;
            }
            // Normally pushed content pages show a back button in the navigation bar. This is what
            // separates them from modal pushes.
            if (page is AppContentPage newContentPage) {
                newContentPage.ShowNavigationBarBackButton = true;
            }

            await MainNavigation.PushAsync(page, animated);
        }

        /// <summary>
        /// Pushed on the same stack as GoToPageAsync and not with PushModalAsync. The page is
        /// marked modal through its properties instead, and IsInModalState and HideModal read them
        /// later.
        /// </summary>
        public static async Task GoToPageModalAsync(Page page, bool animated = ANIMATE_DEFAULT, TransitionType transition = TRANSITION_DEFAULT, bool allowClose=false) {
            if( TryHideFlyout() && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ) {
                await Task.Delay(AppConstants.FLYOUT_DURATION); // give Xamarin.Forms flyout a chance to hide before changing the detail page
            }

            _transitionStartedStamp = System.DateTime.Now.Ticks;

            if (MainNavigationPage is AppNavigationPage navPage) {
                navPage.Transition  =   transition;
            }
            if (page is AppNavigationPage newNavPage) {
                newNavPage.Transition   =    transition;
            }
            // The hardware back button is disabled. The bar back button appears only when
            // allowClose is true, so by default the page can be left only by code such as
            // HideModal.
            if (page is AppContentPage newContentPage) {
                newContentPage.DisablePhysicalBackButton = true;
                newContentPage.ShowNavigationBarBackButton = allowClose;
            }

            await MainNavigation.PushAsync(page, animated);
        }

        /// <summary>
        /// Throws ArgumentException for any page that is not a PopupPage. It still stamps the
        /// transition start so FinishTransition(isPopup: true) can measure from this push.
        /// </summary>
        public static Task GoToPagePopupAsync(Page page, bool animated = true, TransitionType transition = TRANSITION_DEFAULT) {
            if (!(page is Rg.Plugins.Popup.Pages.PopupPage popup)) {
                throw new ArgumentException("Only PopupPages are supported for this action");
            }

            _transitionStartedStamp = System.DateTime.Now.Ticks;

            return PopupNavigation.PushAsync(popup, animated);
        }

        /// <summary>
        /// Throws for a null or empty route. It returns early when the top routable page already
        /// has this route, passing it the new parameter and data rather than pushing a duplicate.
        /// </summary>
        public static async Task GoToRouteAsync(string route, object routeParameter = null, object routeParameterData = null, Action<Page> onPageNavigating = null, bool animated = ANIMATE_DEFAULT, TransitionType transition = TRANSITION_DEFAULT) {
            if (string.IsNullOrEmpty(route))
                throw new ArgumentException("route cannot be null");

            // The var pattern always matches, so a null RouteName simply fails the comparison
            // against the non-empty route.
            if (CurrentRoutePage?.RouteName is var sourceRoute) {
                if (route == sourceRoute) {
                    CurrentRoutePage?.UpdateRouteParameter(routeParameter, routeParameterData);
                    return;
                }
            }

            // These three routes are handled by MemberRoot itself. The stack is popped to its root
            // without animation, and SetRoute is applied only when the main page is a MemberRoot.
            if (route == "home" || route == "in_store" || route == "savings") {
                await MainNavigation.PopToRootAsync(animated: false);
                
                if (Application.Current.MainPage is MemberRoot memberRoot) {
                    memberRoot.SetRoute(route);
                }
                
            } else if (route == "open_url") {
                // The URL is launched only when it is a non-empty string and the current member
                // has a public key. The $member_public_key$ placeholder is replaced with that key
                // first. Otherwise nothing happens.
                if (routeParameter is string url && !string.IsNullOrEmpty(url)) {
                    if (!string.IsNullOrEmpty(AuthenticationContext.CurrentMember?.PublicKey)) {
                        url = url.Replace("$member_public_key$", AuthenticationContext.CurrentMember.PublicKey);
                        await Xamarin.Essentials.Launcher.OpenAsync(url);
                    }
                }
            } else {
                // Any other route is turned into a fresh page, which is passed to onPageNavigating
                // before the push so callers can configure it.
                var page = ResolvePageByRoute(route, routeParameter, routeParameterData);
                onPageNavigating?.Invoke(page);

                await GoToPageAsync(page, animated, transition);
            }
        }

        /// <summary>
        /// Unlike GoToRouteAsync, it has no same-route check and no special routes. Every route
        /// goes through ResolvePageByRoute, which throws for unknown names.
        /// </summary>
        public static async Task GoToRouteModalAsync(string route, object routeParameter = null, object routeParameterData = null, Action<Page> onPageNavigating = null, bool animated = ANIMATE_DEFAULT, TransitionType transition = TRANSITION_DEFAULT, bool allowClose=false) {
            var page = ResolvePageByRoute(route, routeParameter, routeParameterData);
            onPageNavigating?.Invoke(page);

            await GoToPageModalAsync(page, animated, transition, allowClose);
        }

        /// <summary>
        /// The resolved page must be a PopupPage, or GoToPagePopupAsync throws. By then
        /// onPageNavigating has already run and any toast has been hidden.
        /// </summary>
        public static async Task GoToRoutePopupAsync(string route, object routeParameter = null, object routeParameterData = null, Action<Page> onPageNavigating = null, bool animated = true, TransitionType transition = TRANSITION_DEFAULT) {
            var page = ResolvePageByRoute(route, routeParameter, routeParameterData);
            onPageNavigating?.Invoke(page);
            // Any toast is removed first, so the new popup is not stacked under or beside it.
            await HideToastDialog();

            await GoToPagePopupAsync(page, animated, transition);
        }

        /// <summary>
        /// Reads the top of the stack: a content page reports its own DisablePhysicalBackButton. A
        /// navigation page reports the one on its current content page. Anything else counts as not
        /// modal.
        /// </summary>
        public static bool IsInModalState   => MainNavigation?.NavigationStack?.LastOrDefault() is AppContentPage page ? page.DisablePhysicalBackButton : MainNavigation?.NavigationStack?.LastOrDefault() is AppNavigationPage nav && nav.CurrentPage is AppContentPage ? (nav.CurrentPage as AppContentPage).DisablePhysicalBackButton : false;
        public static bool IsInPopupState   => PopupNavigation?.PopupStack?.Count > 0;
        /// <summary>
        /// When the top page is a TabbedPage, the selected tab is the routable page. The result is
        /// null when the relevant page does not implement IRoutablePage.
        /// </summary>
        public static IRoutablePage CurrentRoutePage => MainNavigation?.NavigationStack?.LastOrDefault() is TabbedPage tabbedPage ? tabbedPage.CurrentPage as IRoutablePage : MainNavigation?.NavigationStack?.LastOrDefault() as IRoutablePage;
        /// <summary>
        /// When a page with this route is somewhere on the stack, it pops one page and calls itself
        /// again until the top page has the route. When none is present, it does nothing. The three
        /// MemberRoot routes are never popped to.
        /// </summary>
        public static async Task PopToRouteAsync(string route) {
            if (route == "home" || route == "in_store" || route == "savings") {
                return;
            }

            if (MainNavigation?.NavigationStack?.LastOrDefault() is IRoutablePage lastPage && lastPage.RouteName == route) {
                return;
            }

            // The match is made on the first page in stack order with this route. The recursion
            // ends once the top check above succeeds.
            if (MainNavigation?.NavigationStack?.FirstOrDefault(x => x is IRoutablePage routablePage && routablePage.RouteName == route) is Page page) {
                await MainNavigation?.PopAsync();
                await PopToRouteAsync(route);
            }
        }

        /// <summary>
        /// Pops the top page only when it is in modal state, so a normal page is never removed by
        /// this call.
        /// </summary>
        public static Task HideModal(bool animated = true) {
            if (!IsInModalState) {
                return Task.CompletedTask;
            }

            return MainNavigation?.PopAsync(animated);
        }

        public static Task ShowLoadingDialog(bool animated = true) {
            return PopupNavigation.PushAsync(new Views.LoadingPopupPage(), animated);
        }

        /// <summary>
        /// Removes a LoadingPopupPage through the TryPopAsync extension. Each dialog helper below
        /// calls this first, so a dialog never opens together with the spinner.
        /// </summary>
        public static Task HideLoadingDialog(bool animated = true) {
            return PopupNavigation.TryPopAsync<LoadingPopupPage>(animated);
        }

        public static Task HideToastDialog(bool animated = false) {
            return PopupNavigation.TryPopAsync<ToastPopupPage>(animated);
        }

        /// <summary>
        /// The message and status go straight into a new SimplePopupPage pushed on the popup stack.
        /// </summary>
        public static async Task ShowSimpleDialog(string message, StatusStates status = StatusStates.Default, bool animated = true) {
            await HideLoadingDialog(animated: true);

            await PopupNavigation.PushAsync(new SimplePopupPage(message, status), animated);
        }

        public static async Task ShowAlertDialog(string title, string message, StatusStates status = StatusStates.Default, Func<Task> onClosedCallback = null, bool animated = true, string closeButtonText = "Zatvori") {
            await HideLoadingDialog(animated: true);

            await PopupNavigation.PushAsync(new AlertPopupPage(title, message, status, onClosedCallback, closeButtonText), animated);
        }

        /// <summary>
        /// The callback receives the user's choice. GoToGuestRoot uses it to run sign-out only when
        /// the choice is true.
        /// </summary>
        public static async Task ShowConfirmDialog(string title, string message, Func<bool, Task> onClosedCallback, bool animated = true, string confirmButtonText = "Nastavi", string cancelButtonText = "Odustani") {
            await HideLoadingDialog(animated: true);

            await PopupNavigation.PushAsync(new ConfirmPopupPage(title, message, onClosedCallback, confirmButtonText, cancelButtonText), animated);
        }

        /// <summary>
        /// Returns without showing anything when a toast is already on top of the popup stack, so
        /// repeated calls do not stack toasts.
        /// </summary>
        public static async Task ShowToastDialog(string message, StatusStates status = StatusStates.Default, int autoDismissAfter = 2000, bool animated = true) {
            if (PopupNavigation.HasOnTop<ToastPopupPage>())
                return;

            await HideLoadingDialog(animated: true);

            await PopupNavigation.PushAsync(new ToastPopupPage(message, status), animated);

            // Not awaited, so this method returns right after the push while dismissal runs in the
            // background.
            TryDismissToast(autoDismissAfter);
        }

        /// <summary>
        /// Fire-and-forget timer. With the default 2000 ms the toast is removed about two seconds
        /// after it appears. A delay of zero or less leaves the toast until something else hides
        /// it.
        /// </summary>
        private static async void TryDismissToast(int delay)
        {
            if (delay > 0)
            {
                await Task.Delay(delay);
                await HideToastDialog(animated: false);
            }
        }

        /// <summary>
        /// Each call builds a new page instance. Routes that need a parameter check its runtime
        /// type and throw ArgumentException when it does not match. Unknown routes also throw.
        /// </summary>
        private static Page ResolvePageByRoute(string route, object routeParameter = null, object routeParameterData = null) {
            switch (route) {
                case "signin":
                    return new SignInPage();

                case "signin_history":
                    return new SignInHistoryPopupPage();

                case "forgottenpassword":
                    return new ForgottenPasswordPage();

                case "signup":
                    return new SignUpPage();

                case "account":
                    return new AccountPage();

                case "transaction_filters":
                    return new TransactionsFiltersPopupPage();

                case "transaction_details":
                    switch (routeParameter) {
                        case TransactionViewModel t: return new TransactionDetailsPopupPage(t);
                        default: throw new ArgumentException("routeParameter should be TransactionViewModel");
                    }

                case "profile":
                    return new ProfilePage();

                case "change_password":
                    return new ChangePasswordPage();

                case "communication":
                    return new CommunicationPage();

                case "family":
                    return new FamilyPage();

                case "clubs":
                    return new ClubsPage();

                case "administration":
                    return new AdministrationPage();

                case "account_suspend":
                    return new SuspendPage();

                case "club_profile":
                    switch (routeParameter) {
                        case ClubViewModel clubViewModel: return new ClubProfilePage(clubViewModel);
                        default: throw new ArgumentException("routeParameter should be ClubViewModel");
                    }

                case "club_deactivation":
                    switch (routeParameter) {
                        case ClubViewModel clubViewModel: return new ClubDeactivationPage(clubViewModel);
                        default: throw new ArgumentException("routeParameter should be ClubViewModel");
                    }

                // Accepts a boxed Int32 or anything whose ToString parses as one. A parameter of
                // "3" gives OffersListPage(3), while "abc" or null throws.
                case "offers":
                    switch (routeParameter) {
                        case Int32 t:   return new OffersListPage(t);
                        default: {
                            if (Int32.TryParse(routeParameter?.ToString(), out var i)) {
                                return new OffersListPage(i);
                            }
                            throw new ArgumentException("routeParameter should be convertable to Int32");
                        }
                    }

                // Only a boxed ValueTuple<long, long> matches. A tuple of two ints is a different
                // type and throws.
                case "offers_carousel":
                    switch (routeParameter) {
                        case ValueTuple<long, long> t: return new OffersCarouselPage(t);
                        default: throw new ArgumentException("routeParameter should be ValueTuple");
                    }

                case "offers_filters":
                    return new OffersFiltersPopupPage();

                case "donations":
                    return new DonationsPage();

                case "donation":
                    switch (routeParameter) {
                        case DonationItemViewModel t: return new DonationPage(t);
                        default: throw new ArgumentException("routeParameter should be DonationItemViewModel");
                    }

                // Both parameter and data are passed through unchecked. The page decides what they
                // mean.
                case "html_content":
                    return new HtmlContentPage(routeParameter, routeParameterData);

                case "barcode_detail":
                    switch (routeParameter) {
                        case BarcodeViewModel t: return new BarcodePopupPage(t);
                        default: throw new ArgumentException("routeParameter should be BarcodeViewModel");
                    }

                // Unlike offers, a missing or unparseable parameter does not throw. The string "7"
                // gives PrizeGamesPage(7), and "x" gives PrizeGamesPage(null).
                case "prize_games":
                    switch (routeParameter) {
                        case int t:     return new PrizeGamesPage(t);
                        default: {
                            if (Int32.TryParse(routeParameter?.ToString(), out var gameId)) {
                                return new PrizeGamesPage(gameId);
                            }
                            return new PrizeGamesPage(null);
                        }
                    }

                case "prize_game_profile":
                    switch (routeParameter) {
                        case PrizeGameViewModel t: return new PrizeGameProfilePage(t);
                        default: throw new ArgumentException("routeParameter should be PrizeGameViewModel");
                    }

                default: throw new ArgumentException("Route not found");
            }
        }

        private static bool PageCanStack(Page page) {
            return true;
        }

        /// <summary>
        /// Shared across all pushes. It stays 0 until the first push, and then FinishTransition
        /// sees a huge elapsed time and returns at once.
        /// </summary>
        private static long _transitionStartedStamp = 0;

        /// <summary>
        /// Waits only for the remaining part of the expected transition, on Android or for popups.
        /// With a 300 ms duration and 120 ms already passed since the last push, it delays about
        /// 180 ms. If the full duration has passed, it returns a completed task.
        /// </summary>
        public static Task FinishTransition(bool isPopup = false) {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android | isPopup) {
                int transitionDurationAndroid = (isPopup) ? AppConstants.POPUP_PAGE_TRANSITION_DURATION : AppConstants.PAGE_TRANSITION_DURATION;

                var now = System.DateTime.Now.Ticks;
                // One tick is 100 ns, so TimeSpan converts the tick difference into elapsed
                // milliseconds.
                var diff = new TimeSpan(now - _transitionStartedStamp);

                // time since transition started in milliseconds
                double transitionPassed = diff.TotalMilliseconds;
                if (transitionPassed < transitionDurationAndroid) {
                    // Convert.ToInt32 rounds the remainder, so a small leftover can round to 0.
                    // The check below then skips the delay.
                    int timeDiff = System.Convert.ToInt32(transitionDurationAndroid - transitionPassed);
                    if (timeDiff > 0) {
                        return Task.Delay(timeDiff);
                    }
                }
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// The permission status is read before the request so the two can be compared. Without
        /// camera access, an alert explains that access must be granted in settings. Otherwise a
        /// scanner page is pushed normally.
        /// </summary>
        public static async Task                   ShowScannerPage(Action<Result> onScanResult) {
            var checkStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            var status      = await Permissions.RequestAsync<Permissions.Camera>();

            // On Android a changed status means the permission prompt was just shown, so there is
            // a short pause before any page or dialog opens.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android && checkStatus != status)
            {
                await Task.Delay(100);
            }

            if (status != PermissionStatus.Granted) {
                await ShowAlertDialog("Skeniraj barkod kartice", "Za mogućnost skeniranja potrebno je odobriti pristup kameri u postavkama telefona.");

            } else {
                var scanPage = new AppScannerPage {
                    Title = "Skeniraj barkod kartice"
                };
                // Scanning stops right away so no second result is raised. The callback runs and
                // the scanner page is popped on the main thread, in that order.
                scanPage.OnScanResult += result => {
                    scanPage.IsScanning = false;
                    Device.BeginInvokeOnMainThread(async () => {
                        onScanResult.Invoke(result);

                        await MainNavigation.PopAsync();
                    });
                };

                await GoToPageAsync(scanPage);
            }
        }

        /// <summary>
        /// Ignored when data is null or a modal or popup is showing. The screenId must be a string
        /// that parses to a key of _screenRoutes. For example, "20" maps to ("offers", 1) and ends
        /// in OffersListPage(1).
        /// </summary>
        public static async Task GoToScreenAsync(IDictionary<string, object> data) {
            if (data != null && !IsInModalState && !IsInPopupState) {
                if (data.TryGetValue(SCREEN_ID_KEY, out var screenIdValue) && screenIdValue is string screenIdStr && int.TryParse(screenIdStr ?? string.Empty, out var screenId) && _screenRoutes.TryGetValue(screenId, out var screen)) {
                    try {
                        object routeParameter = screen.Item2;
                        // A fixed parameter from the table wins. Otherwise the payload's
                        // screenParam is used, so for id 64 with screenParam "7" the route gets
                        // "7".
                        if (routeParameter == null && data.TryGetValue(SCREEN_PARAM_KEY, out var payloadParameter)) {
                            routeParameter = payloadParameter;
                        }

                        // dynamic routes have to be available in current member codebook
                        if (DYNAMIC_ROUTES.Contains(screen.Item1)) {
                            // Codebook lookup for dynamic routes. A missing menu or no matching
                            // item stops the navigation silently.
                            var menuItems = await _codebookStore.GetMenuItems();
                            // Only the route name has to match when the table parameter is null,
                            // which is the case for every dynamic entry. When a parameter is
                            // fixed, it is compared as a string with null treated as empty.
                            var menuItem = menuItems?.FirstOrDefault(x => x.RouteName == screen.Item1 && (screen.Item2 == null || (x.RouteParameter ?? string.Empty) == (routeParameter?.ToString() ?? string.Empty)));
                            if (menuItem == null) {
                                return; // menu item is not available - do not redirect
                            }
                        }

                        // Popping first means an existing page for this route is reused:
                        // GoToRouteAsync then finds it on top and only updates its parameter.
                        await PopToRouteAsync(screen.Item1);
                        await GoToRouteAsync(screen.Item1, routeParameter);
                    } catch (Exception ex) {
                        // Any failure in lookup or navigation is logged and swallowed, so a bad
                        // payload never reaches the caller.
                        ExceptionHelper.Log(ex);
                    }
                }
            }
        }
    }
}
