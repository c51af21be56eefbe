/*
 * Runs the family feature end to end through AppHarness: tests sign members in and out on one
 * phone, tap through the family page and its confirmation popups, and assert on both the page text
 * and AppHarness.Server.State. Row glyph buttons carry no text, so TapButtonAfter and TapJoin find
 * them by scanning the numbered lines of app.Text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class FamilyTests
    {
        /// <summary>
        /// Seeded card codes; the page shows them grouped, e.g. PETRA as "1001 00000 00048".
        /// </summary>
        const string ANA = "10010000000024", MARKO = "10010000000031", PETRA = "10010000000048";

        /// <summary>
        /// Matches an extra tappable view between the menu button and "Početna"; the first test
        /// expects it absent for PETRA and present for IVAN once her request is waiting for him.
        /// </summary>
        static readonly Regex MenuButtonDot = new Regex(@"AppMaterialContentButton \(tap\)\s+\d+\. Label ""[^""]*""[^\n]*\s+\d+\. AppMaterialContentView \(tap\)\s+\d+\. Label ""Početna""");

        /// <summary>The main menu's family item with its badge.</summary>
        static Regex Badge(string count) => new Regex(@"Label ""Moja obitelj""\s+\d+\. AppMaterialContentView \(tap\)\s+\d+\. Label """ + count + @"""");

        /// <summary>
        /// Any card besides MARKO and PETRA, ANA's included, signs in with IVAN's password.
        /// </summary>
        static string Password(string card) => card == MARKO ? "Marko2024A" : card == PETRA ? "Petra2024A" : AppHarness.IVAN_PASSWORD;

        /// <summary>Signs the shown member out from the home page and the other one in, on the same phone.</summary>
        static void SwitchTo(AppHarness app, string card)
        {
            // The order is menu, sign-out item, confirm; the sign-in page's first Entry then takes
            // the card and its second Entry the password.
            app.Tap("AppMaterialContentButton");
            app.Tap("Odjava");
            app.Tap("Odjavi me");
            app.Type("Entry", card);
            app.Type("Entry", Password(card), 2);
            app.Tap("Prijavi me");
        }

        /// <summary>The family page through the main menu.</summary>
        static string OpenFamily(AppHarness app)
        {
            app.Tap("AppMaterialContentButton");
            return app.Tap("Moja obitelj");
        }

        /// <summary>Taps the nth button after the first line showing the text (a row's glyph buttons).</summary>
        static string TapButtonAfter(AppHarness app, string shown, int nth = 1)
        {
            var lines = app.Text.Split('\n').Select(l => l.Trim()).ToList();
            // Searches from the first line containing the text and takes the nth button line from
            // there, e.g. nth 2 after "Petra B." is her row's second glyph. A missing text makes
            // FindIndex return -1, and Skip(-1) skips nothing, so the search runs from the top;
            // too few buttons make ElementAt throw.
            var line = lines.Skip(lines.FindIndex(l => l.Contains(shown))).Where(l => l.Contains(". Button ")).ElementAt(nth - 1);
            // Lines read like "17. Button ...", so the part before the first dot is the element
            // number to tap, giving "tap 17".
            return app.Do("tap " + line.Substring(0, line.IndexOf('.')));
        }

        /// <summary>The join button: the last glyph button of the page.</summary>
        static string TapJoin(AppHarness app) => app.Tap(". Button ", app.Text.Split('\n').Count(l => l.Contains(". Button ")));

        [Fact]
        public void A_join_request_sent_by_one_member_is_confirmed_by_the_other_and_both_see_the_new_family()
        {
            using var app = AppHarness.SignedIn(PETRA, Password(PETRA));
            Assert.DoesNotMatch(MenuButtonDot, app.Text);
            OpenFamily(app);
            app.Type("Entry", AppHarness.IVAN);
            Assert.Contains("Pošalji zahtjev?", TapJoin(app));
            Assert.Contains("Uspješno ste poslali zahtjev.", app.Tap("Nastavi"));
            app.Tap("Zatvori");
            app.Do("back");

            SwitchTo(app, AppHarness.IVAN);
Assert.Matches(MenuButtonDot, app.Text);
            // The badge reads 2 here and 1 once PETRA's request has been accepted.
            Assert.Matches(Badge("2"), app.Tap("AppMaterialContentButton"));
            app.Tap("Moja obitelj");
            Assert.Contains("Petra B.", app.Text);
            // The second glyph of a request row accepts it; the first one rejects, as the
            // role-change test shows.
            Assert.Contains("Prihvati zahtjev?", TapButtonAfter(app, "Petra B.", 2));
            Assert.Contains("Uspješno ste prihvatili zahtjev.", app.Tap("Nastavi"));
            Assert.Contains("Pridruženi član 1001 00000 00048", app.Text);
            var petra = AppHarness.Server.State.FindCard(PETRA);
            // Accepting puts PETRA's card on account 1 with member type 2; a removed member goes
            // back to type 1 on another account.
            Assert.Equal((1L, 2), (petra.accountId, petra.memberTypeId));
            app.Tap("Zatvori");
            app.Do("back");
            Assert.Matches(Badge("1"), app.Tap("AppMaterialContentButton"));
            app.Do("back");

            SwitchTo(app, PETRA);
            OpenFamily(app);
            Assert.Contains("Glavni član 1001 00000 00017", app.Text);
            Assert.Contains("Pridruženi član 1001 00000 00048", app.Text);
            // Pulling PETRA's row must not show the main card's code as a label of its own.
            Assert.DoesNotContain("Label \"1001 00000 00017\"", app.Do("pull " + app.Number("Petra B.")));
        }

        [Fact]
        public void Joining_checks_the_card_code_first_sends_nothing_when_cancelled_and_shows_the_servers_refusal()
        {
            using var app = AppHarness.SignedIn(MARKO, Password(MARKO));
            OpenFamily(app);
            Assert.Contains("Upišite broj kartice", TapJoin(app));
            app.Type("Entry", "123");
            // A code without 14 digits is refused before any confirmation popup opens.
            Assert.Contains("Broj kartice mora imati 14 znamenki", TapJoin(app));
            Assert.DoesNotContain("ConfirmPopupPage", app.Text);
            app.Type("Entry", "");
            // The glyph beside the card field opens the scanner, and its result goes through the
            // same 14-digit check.
            TapButtonAfter(app, "Broj kartice");
            Assert.Contains("AppScannerPage", app.Text);
            Assert.Contains("Broj kartice mora imati 14 znamenki", app.Do("scan 12A"));

            app.Type("Entry", ANA);
            TapJoin(app);
            app.Tap("Odustani");
            // Cancelling at the popup sends nothing, so the two seeded requests are all the server
            // holds.
            Assert.Equal(2, AppHarness.Server.State.requests.Count);

            TapJoin(app);
            // Confirming this time gets the server's duplicate answer, and no further request is
            // stored.
            Assert.Contains("Zahtjev je već poslan.", app.Tap("Nastavi"));
            Assert.Equal(2, AppHarness.Server.State.requests.Count);
        }

        [Fact]
        public void Become_main_and_leave_are_for_additional_members_and_the_page_follows_the_changed_roles()
        {
            using var app = AppHarness.SignedIn(ANA, Password(ANA));
            OpenFamily(app);
            // An additional member's page has two glyph buttons and offers leaving; the main
            // member's page does not offer leaving.
            Assert.Equal(2, app.Text.Split('\n').Count(l => l.Contains(". Button ")));
            Assert.Contains("Izađi iz obitelji", app.Text);
            app.Tap("Želim postati glavni član");
            Assert.Contains("Uspješno ste poslali zahtjev.", app.Tap("Nastavi"));
            Assert.Contains("Poslali ste zahtjev da postanete glavni član.", app.Tap("Zatvori"));
            app.Do("back");

            SwitchTo(app, AppHarness.IVAN);
            OpenFamily(app);
            Assert.DoesNotContain("Izađi iz obitelji", app.Text);
            // Rejecting MARKO's request leaves his card on its own account 2.
            Assert.Contains("Odbij zahtjev?", TapButtonAfter(app, "Marko K."));
            Assert.Contains("Uspješno ste odbili zahtjev.", app.Tap("Nastavi"));
            app.Tap("Zatvori");
            Assert.DoesNotContain("Marko K.", app.Text);
            Assert.Equal(2L, AppHarness.Server.State.FindCard(MARKO).accountId);

            // The second glyph after ANA's main-member request accepts it, and the page swaps the
            // two roles.
            Assert.Contains("Ana H. želi postati glavni član.", TapButtonAfter(app, "želi postati glavni član.", 2));
            app.Tap("Nastavi");
            app.Tap("Zatvori");
            Assert.Contains("Glavni član 1001 00000 00024", app.Text);
            Assert.Contains("Pridruženi član 1001 00000 00017", app.Text);

            app.Tap("Izađi iz obitelji");
            Assert.Contains("Uspješno ste izašli iz obitelji.", app.Tap("Nastavi"));
            // After leaving, IVAN's card heads a family of its own, off account 1 and without ANA.
            Assert.Contains("Glavni član 1001 00000 00017", app.Text);
            Assert.DoesNotContain("Ana H.", app.Text);
            Assert.NotEqual(1L, AppHarness.Server.State.FindCard(AppHarness.IVAN).accountId);
        }

        [Fact]
        public void The_main_member_removes_an_additional_member_and_a_sender_cancels_a_request()
        {
            using var app = AppHarness.SignedIn();
            OpenFamily(app);
            Assert.Contains("Izuzmi iz obitelji", TapButtonAfter(app, "Ana H."));
            // The popup's "Izuzmi iz obitelji" text also matches "Izuzmi", hence nth 2 for its
            // confirm button.
            Assert.Contains("Uspješno ste uklonili člana.", app.Tap("Izuzmi", 2));
            Assert.DoesNotContain("Ana H.", app.Tap("Zatvori"));
            var ana = AppHarness.Server.State.FindCard(ANA);
            Assert.Equal((true, 1), (ana.accountId != 1, ana.memberTypeId));
            app.Do("back");

            SwitchTo(app, MARKO);
            OpenFamily(app);
            // MARKO's pending request is the row showing IVAN's card, and that row's glyph cancels
            // it.
            Assert.Contains("Otkaži zahtjev?", TapButtonAfter(app, "1001 00000 00017"));
            Assert.Contains("Uspješno ste otkazali zahtjev.", app.Tap("Nastavi"));
            Assert.DoesNotContain("Poslali ste zahtjev", app.Tap("Zatvori"));
            Assert.DoesNotContain(AppHarness.Server.State.requests, r => r.fromId == 3);
        }
    }
}
