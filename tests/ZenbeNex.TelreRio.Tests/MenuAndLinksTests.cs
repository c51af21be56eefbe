/*
 * End-to-end tests of the flyout menu, deep links and pushes, external links, analytics logging
 * and offline and server-error handling. Each test starts the app through AppHarness on a freshly
 * seeded backend and drives the text screen with taps and typed commands, including "link",
 * "push", "receive" and "network". It then checks the rendered text, the URIs handed to Launcher
 * and the events the server recorded. Tests that cut the network restore it in a finally block, so
 * a failed assertion does not leave the phone offline.
 */
using System.Collections.Generic;
using System.Linq;
using FormsPlatform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Tests
{
    public class MenuAndLinksTests
    {
        /// <summary>
        /// The backend's live state, reseeded by each AppHarness.Start; tests also edit it directly
        /// to change what the server answers next.
        /// </summary>
        static LoyaltyServer.State State => AppHarness.Server.State;

        /// <summary>The analytics events the server logged: member, action, category, input.</summary>
        static (long?, string, string, string)[] Logged => State.events.Where(e => e.kind == "log").Select(e => (e.memberId, e.a, e.b, e.c)).ToArray();

        /// <summary>The badge shown on a menu item (empty for none).</summary>
        static string Badge(AppHarness app, string title)
        {
            // The badge is the first quoted Label after the line ending with the item's title, up
            // to the ChevronRight icon closing that item. For example, Label "Kuponi", Label "11",
            // icon ChevronRight gives 11. An unknown title makes FindIndex return -1, so the scan
            // starts at the top.
            var lines = app.Text.Split('\n').Select(line => line.Trim()).ToList();
            var item = lines.Skip(lines.FindIndex(l => l.EndsWith($"Label \"{title}\"")) + 1).TakeWhile(l => !l.Contains("ChevronRight"));
            // Substring from the first quote, then Trim('"') strips both quotes.
            return item.Where(l => l.Contains("Label \"")).Select(l => l.Substring(l.IndexOf('"')).Trim('"')).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Depth-first walk of the logical tree, each child before its descendants; the starting
        /// element itself is not yielded.
        /// </summary>
        static IEnumerable<Element> Views(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Views(child).Prepend(child));

        [Fact]
        public void The_main_menu_lists_my_data_the_codebook_items_and_sign_out_with_badges_and_the_version_and_each_item_opens_its_route()
        {
            using var app = AppHarness.SignedIn();
            app.Tap("icon Menu");
            var flyout = app.Text.Substring(0, app.Text.IndexOf("detail:"));
            // The items as their templates drew them, a separator (a line the screen leaves out) as "-".
            var items = TextPlatform.UiThread.Invoke(() => Views(((FlyoutPage)Application.Current.MainPage).Flyout)
                .OfType<StackLayout>().Single(l => BindableLayout.GetItemsSource(l) != null).Children
                .Select(v => v is BoxView ? "-" : ((MenuItemViewModel)v.BindingContext).Title).ToArray());
            // Two separators split the list into three groups, ending with sign-out alone.
            Assert.Equal(new[] { "Moji podaci", "Kuponi", "Ponude", "Novosti", "Transakcije", "Moja obitelj", "Klubovi", "Nagradne igre",
                "Donacije", "-", "O programu", "Pravila programa", "Česta pitanja", "Partneri", "Web trgovina", "-", "Odjava" }, items);
            // The version label is built the same way as the string VersionTracking.Track stores.
            Assert.Contains($"Label \"{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}\"", flyout);
            // Badges come from the seed; Transakcije has none, so its entry is empty.
            Assert.Equal(new[] { "11", "3", "1", "1", "" }, new[] { "Kuponi", "Ponude", "Novosti", "Moja obitelj", "Transakcije" }.Select(t => Badge(app, t)));

            // A list page's title carries its own count, which need not match the badge: Novosti
            // shows 1 on the menu but opens "Novosti (2)".
            foreach (var (title, page) in new[] { ("Moji podaci", "AdministrationPage"), ("Kuponi", "OffersListPage \"Kuponi (11)\""),
                ("Ponude", "OffersListPage \"Ponude (3)\""), ("Novosti", "OffersListPage \"Novosti (2)\""), ("Transakcije", "AccountPage"),
                ("Moja obitelj", "FamilyPage"), ("Klubovi", "ClubsPage"), ("Nagradne igre", "PrizeGamesPage"), ("Donacije", "DonationsPage"),
                ("O programu", "HtmlContentPage \"O programu\""), ("Partneri", "HtmlContentPage \"Partneri\"") })
            {
                // After "back" the flyout may still be open, so the menu icon is tapped only when
                // the screen shows no flyout.
                if (!app.Text.Contains("flyout:"))
                    app.Tap("icon Menu");
                app.Tap($"Label \"{title}\"");
                Assert.Contains($"navigation: TabbedPage \"Početna\" > {page}", app.Text);
                app.Do("back");
            }
            // Single fails on zero or several events, so opening "O programu" must log exactly one
            // open_page.
            Assert.Single(Logged, e => e.Item2 == "open_page" && e.Item3 == "about_program");
        }

        [Fact]
        public void An_html_page_shows_its_address_and_sends_other_links_to_the_browser()
        {
            using var app = AppHarness.SignedIn();
            app.Tap("icon Menu");
            app.Tap("Label \"Pravila programa\"");
            Assert.Contains("WebView https://www.miriro.example/pravila", app.Text);
            // Only URIs opened after this point are compared.
            var opened = Launcher.OpenedUris.Count;

            // Typing an address into the WebView stands for following a link. The program's own
            // address stays in the view, while the other goes to the browser decoded (%20 becomes
            // a space).
            app.Do($"type {app.Number("WebView")} https://www.miriro.example/pravila");
            app.Do($"type {app.Number("WebView")} https://www.partner-portal.example/akcija%20tjedna");
            Assert.Equal(new[] { "https://www.partner-portal.example/akcija tjedna" }, Launcher.OpenedUris.Skip(opened));
            Assert.Contains("WebView https://www.miriro.example/pravila", app.Text);
        }

        [Fact]
        public void An_external_link_opens_in_the_browser_with_the_members_key_and_not_at_all_without_one()
        {
            using var app = AppHarness.SignedIn();
            app.Tap("icon Menu");
            app.Tap("Label \"Web trgovina\"");
            // The member's public key is added as the kljuc parameter.
            Assert.Equal("https://shop.miriro.example/?kljuc=pk0001c7e1", Launcher.OpenedUris.Last());

            app.Tap("Label \"Odjava\"");
            app.Tap("Odjavi me");
            // With no key for backend member 2, the shop item opens nothing after signing in with
            // the second card.
            State.Find(2).publicKey = null;
            app.Type("Entry", "10010000000024");
            app.Type("Entry", AppHarness.IVAN_PASSWORD, 2);
            app.Tap("Prijavi me");
            var opened = Launcher.OpenedUris.Count;
            app.Tap("icon Menu");
            app.Tap("Label \"Web trgovina\"");
            Assert.Equal(opened, Launcher.OpenedUris.Count);
        }

        [Fact]
        public void A_link_or_an_opened_push_opens_its_screen_and_a_push_of_an_offer_is_confirmed_but_nothing_opens_signed_out_or_under_a_popup()
        {
            using var app = AppHarness.Start();
            app.Do("link miriro://app?screenId=5");
            app.Do("push screenId=5");
            // Signed out, the link and the push leave the sign-in page alone; the newline shows
            // nothing is stacked above it.
            Assert.Contains("navigation: SignInPage \"Prijava\"\n", app.Text);

            app.SignIn();
            app.Do("link miriro://app?screenId=20&screenParam=3");
            Assert.Contains("> OffersListPage \"Kuponi (11)\"", app.Text);
            app.Do("back");
            // A parameter with no equals sign is passed over.
            app.Do("link miriro://app?preview&screenId=20&screenParam=3");
            Assert.Contains("> OffersListPage \"Kuponi (11)\"", app.Text);
            // An opened push both navigates and confirms its offer; a received one only confirms.
            app.Do("push screenId=63 screenParam=faq pushSubjectOfferId=77 pushChannelId=3");
            Assert.Contains("> HtmlContentPage \"Česta pitanja\"", app.Text);
            Assert.Contains("WebView https://www.miriro.example/pitanja", app.Text);
            app.Do("receive pushSubjectOfferId=78 pushChannelId=2");
            // The third value separates an opened push (4) from a received one (3).
            Assert.Equal(new[] { ("77", "3", "4"), ("78", "2", "3") }, State.events.Where(e => e.kind == "confirm" && e.memberId == 1).Select(e => (e.a, e.b, e.c)));

            app.Do("push screenId=60");
            Assert.StartsWith("navigation: TabbedPage \"Početna\"\n", app.Text);
            app.Tap("icon Menu");
            app.Tap("Label \"Odjava\"");
            // Under the sign-out confirmation popup, neither the link nor the push navigates.
            app.Do("link miriro://app?screenId=5");
            app.Do("push screenId=41");
            Assert.StartsWith("flyout:", app.Text);
            Assert.Contains("Jeste li sigurni da se želite odjaviti?", app.Text);
        }

        [Fact]
        public void Page_opens_and_actions_are_logged_on_the_server_a_guests_too_and_none_offline()
        {
            using var app = AppHarness.Start();
            app.Type("Entry", AppHarness.IVAN);
            app.Tap("Prijavi me");
            // A sign-in without a password is logged with no member and the card code as input.
            Assert.Contains((null, "sign_in_error", "user", "card_code=" + AppHarness.IVAN), Logged);

            app.Type("Entry", AppHarness.IVAN_PASSWORD, 2);
            app.Tap("Prijavi me");
            Assert.Contains((1L, "sign_in", "user", null), Logged);
            Assert.Contains((1L, "open_page", "homepage", null), Logged);

            app.Do("network off");
            try
            {
                // Opening My data offline logs nothing.
                MemberSettingsTests.OpenMyData(app);
                Assert.DoesNotContain(Logged, e => e.Item3 == "profile_administration");
            }
            finally
            {
                app.Do("network on");
            }
            app.Tap("Label \"Kanali komunikacije\"");
            // Back online, page opens are logged again.
            Assert.Contains((1L, "open_page", "contact_consents", null), Logged);
        }

        [Fact]
        public void A_page_needing_the_network_offline_offers_a_retry_that_loads_it_once_the_network_is_back()
        {
            using var app = AppHarness.SignedIn();
            MemberSettingsTests.OpenMyData(app);
            app.Do("network off");
            try
            {
                app.Tap("Label \"Kanali komunikacije\"");
                Assert.Contains("Provjerite internetsku vezu i pokušajte ponovo.", app.Text);
                app.Tap("Pokušaj ponovo");
                // A retry while still offline shows the retry prompt again.
                Assert.Contains("Pokušaj ponovo", app.Text);

                // The network comes back while the app is in the background, so only the retry sees it.
                app.Head.Sleep();
                app.Do("network on");
                app.Head.Resume();
                Assert.Contains("Pokušaj ponovo", app.Text);
                app.Tap("Pokušaj ponovo");
                Assert.Contains("Akcije i popusti", app.Text);

                app.Do("back");
                app.Do("back");
                app.Do("network off");
                app.Tap("icon Menu");
                app.Tap("Label \"O programu\"");
                Assert.Contains("Pokušaj ponovo", app.Text);
                // Unlike the consents page, the About page reloads by itself when the network
                // returns, without tapping the retry.
                app.Do("network on");
                Assert.Contains("WebView https://www.miriro.example/o-programu", app.Text);
            }
            finally
            {
                app.Do("network on");
            }
        }

        [Fact]
        public void A_server_error_shows_that_the_action_failed_with_the_servers_message()
        {
            using var app = AppHarness.SignedIn();
            // With code list 111 gone, the backend fails the load behind "Kanali komunikacije";
            // the page shows a fixed title over the server's own message.
            State.codeLists.Remove(111);
            MemberSettingsTests.OpenMyData(app, "Kanali komunikacije");
            Assert.Contains("Label \"Akcija neuspješna\"", app.Text);
            Assert.Contains("Label \"Šifrarnik ne postoji.\"", app.Text);
        }
    }
}
