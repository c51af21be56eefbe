/*
 * Opens every route and dialog that NavigationHelper offers on a signed-in app, one after another.
 * Each is closed with back before the next one opens. Pages that take input get a fresh view model
 * or a plain value as their parameter. The test passes when none of the openings logged a XAML
 * parse error or a missing dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FormsPlatform;
using Xamarin.Forms.Xaml;
using Xunit;
using ZenbeNex.TelreRio.Host;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Tests
{
    public class PagesTests
    {
        /// <summary>Runs a navigation of the app on its UI thread and waits for it to end.</summary>
        static void Navigate(AppHarness app, Func<Task> navigation)
        {
            var task = TextPlatform.UiThread.Invoke(navigation);
            // The screen is allowed to settle first; GetResult then rethrows any failure of the
            // navigation in the test.
            app.Screen.WaitIdle();
            task.GetAwaiter().GetResult();
            // Back closes the page or dialog, so every navigation starts from the same screen.
            app.Do("back");
        }

        [Fact]
        public void Every_page_and_popup_loads_with_the_app_resources()
        {
            using var app = AppHarness.SignedIn();
            // Each route is paired with what is passed to it, with null where nothing is passed.
            var routes = new (string route, object parameter)[]
            {
                ("account", null), ("transaction_filters", null), ("transaction_details", new TransactionViewModel { Sections = new System.Collections.Generic.List<TransactionDetailSection>() }),
                ("profile", null), ("change_password", null), ("communication", null), ("family", null), ("clubs", null),
                ("administration", null), ("account_suspend", null), ("club_profile", new ClubViewModel()),
                ("club_deactivation", new ClubViewModel()), ("offers", 1), ("offers_carousel", (1L, 1L)), ("offers_filters", null),
                ("donations", null), ("donation", new DonationItemViewModel()), ("html_content", null),
                ("barcode_detail", new BarcodeViewModel()), ("prize_games", null), ("prize_game_profile", new PrizeGameViewModel()),
                ("signin_history", null), ("forgottenpassword", null), ("signup", null)
            };
            foreach (var (route, parameter) in routes)
            {
                Navigate(app, () => NavigationHelper.GoToRouteAsync(route, parameter));
            }
            Navigate(app, () => NavigationHelper.ShowAlertDialog("Naslov", "Poruka"));
            Navigate(app, () => NavigationHelper.ShowConfirmDialog("Naslov", "Poruka", _ => Task.CompletedTask));
            Navigate(app, () => NavigationHelper.ShowSimpleDialog("Poruka"));
            Navigate(app, () => NavigationHelper.ShowToastDialog("Poruka"));
            Navigate(app, () => NavigationHelper.ShowLoadingDialog(false));
            // TryShowFlyout's result is wrapped in a finished task so it fits the same helper.
            Navigate(app, () => Task.FromResult(NavigationHelper.TryShowFlyout()));
            // Failures are looked up in the logger at the end by their base exception, so one
            // wrapped inside another still counts.
            Assert.DoesNotContain(FirebaseLogger.Logged, e => e.GetBaseException() is XamlParseException || e.GetBaseException() is KeyNotFoundException);
        }
    }
}
