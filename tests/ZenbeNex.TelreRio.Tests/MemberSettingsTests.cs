/*
 * Drives the signed-in app through the "Moji podaci" menu and checks each page against the fake
 * loyalty server's shared State. Tests tap elements by their rendered text and read the screen
 * back as text. They then assert on that text, on what State holds, or on the device Preferences.
 * Some tests change State between taps to stand for a server-side change, then reopen a page to
 * see the app pick it up. OpenMyData does the navigation, and Cell turns a topic/channel pair into
 * a tappable element number and its on/off mark.
 */
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class MemberSettingsTests
    {
        /// <summary>
        /// Card code the test-view test signs in with; that session reads and writes the
        /// test_mode_m2 preference and matches member 2's server record.
        /// </summary>
        const string ANA = "10010000000024";

        /// <summary>
        /// Shared server state that tests read and change in place, so a value set here is what the
        /// app's next request sees.
        /// </summary>
        static LoyaltyServer.State State => AppHarness.Server.State;

        /// <summary>Opens "Moji podaci" from the main menu, then its item with the title, if one is given.</summary>
        internal static void OpenMyData(AppHarness app, string item = null)
        {
            app.Tap("icon Menu");
            app.Tap("Label \"Moji podaci\"");
            // Without an item the test stays on the menu page itself, where the test view switch
            // is shown.
            if (item != null)
                app.Tap($"Label \"{item}\"");
        }

        /// <summary>The check box of a topic's channel on the communication page: its number and whether it is on.</summary>
        static (int Number, bool On) Cell(AppHarness app, string topic, string channel)
        {
            // The screen text has one element per line; trimming drops the indentation so the
            // EndsWith checks see only the element itself.
            var lines = app.Text.Split('\n').Select(line => line.Trim()).ToList();
            // The channel label is searched for only from the topic's label onward, so the first
            // match is that topic's row, and the line just above it is taken as the check box. A
            // topic not on screen gives -1, and the outer FindIndex then throws, so a wrong name
            // fails at once instead of reading another cell.
            var box = lines[lines.FindIndex(lines.FindIndex(l => l.EndsWith($"Label \"{topic}\"")), l => l.EndsWith($"Label \"{channel}\"")) - 1];
            // The element number is the text before the first dot, and the box is on when the line
            // ends with "[x]"; a line reading "14. ... [x]" gives (14, true).
            return (int.Parse(box.Substring(0, box.IndexOf('.'))), box.EndsWith("[x]"));
        }

        [Fact]
        public void Communication_channels_show_the_members_restrictions_and_save_the_switched_off_cells()
        {
            using var app = AppHarness.SignedIn();
            OpenMyData(app, "Kanali komunikacije");
            Assert.Contains("Odaberite kojim kanalima", app.Text);
            // Starting marks: this cell is off and the next one on, so the three taps below flip
            // both kinds.
            Assert.False(Cell(app, "Nagradne igre", "SMS").On);
            Assert.True(Cell(app, "Akcije i popusti", "E-mail").On);

            // Each number is read from the screen as it stands just before its tap.
            app.Do($"tap {Cell(app, "Klubovi", "E-mail").Number}");
            app.Do($"tap {Cell(app, "Akcije i popusti", "E-mail").Number}");
            app.Do($"tap {Cell(app, "Nagradne igre", "SMS").Number}");
            app.Tap("Spremi");
            Assert.Contains("Promjene su uspješno spremljene.", app.Text);
            // The server keeps the switched-off cells as restrictions: after the taps only one
            // channel id holds any, with topic ids 1 and 3.
            var saved = State.Find(1).restrictions;
            Assert.Equal(1, saved.Single().channelId);
            Assert.Equal(new[] { 1, 3 }, saved.Single().topicIds);

            // Closing the message, going back and opening the page again means the three marks
            // checked below come from a fresh opening of the page.
            app.Tap("Zatvori");
            app.Do("back");
            app.Tap("Label \"Kanali komunikacije\"");
            Assert.False(Cell(app, "Akcije i popusti", "E-mail").On);
            Assert.False(Cell(app, "Klubovi", "E-mail").On);
            Assert.True(Cell(app, "Nagradne igre", "SMS").On);
        }

        [Fact]
        public void My_data_opens_each_of_its_pages_and_the_test_view_is_kept_and_reloads_the_offers()
        {
            using var app = AppHarness.SignedIn();
            OpenMyData(app);
            // Each menu item must open its own page directly under the administration page, and
            // back must return to the menu for the next item.
            foreach (var (item, page) in new[] { ("Moji podaci", "ProfilePage"), ("Moja obitelj", "FamilyPage"),
                ("Kanali komunikacije", "CommunicationPage"), ("Promjena lozinke", "ChangePasswordPage"), ("Iščlanjenje iz programa", "SuspendPage") })
            {
                app.Tap($"Label \"{item}\"");
                Assert.Contains($"AdministrationPage \"Moji podaci\" > {page}", app.Text);
                app.Do("back");
            }

            // The coupons were loaded at sign-in; one leaves the server meanwhile.
            State.offers.RemoveAll(o => o.audienceOfferId == 1002);
            Assert.Contains("Switch off", app.Text);
            app.Tap("Switch");
            Assert.Contains("Switch on", app.Text);
            // The switch state is stored per member, under a key ending in m1 for member 1.
            Assert.True(Preferences.Get("test_mode_m1", false));

            app.Do("back");
            app.Tap("icon Menu");
            app.Tap("Label \"Kuponi\"");
            // Eleven coupons including the test coupon show that turning the view on fetched the
            // offers again: the removed coupon is gone and the test one is in.
            Assert.Contains("OffersListPage \"Kuponi (11)\"", app.Text);
            Assert.Contains("Testni kupon", app.Text);
        }

        [Fact]
        public void The_test_view_shows_only_when_the_member_is_eligible_and_each_member_keeps_their_own()
        {
            using var app = AppHarness.SignedIn(ANA, AppHarness.IVAN_PASSWORD);
            // Both members' keys start on, so the test can tell which one the app resets.
            Preferences.Set("test_mode_m1", true);
            Preferences.Set("test_mode_m2", true);
            OpenMyData(app);
            Assert.DoesNotContain("Testni prikaz", app.Text);
            // Read with a default of true, so false means the app wrote false for this member
            // rather than the key being absent.
            Assert.False(Preferences.Get("test_mode_m2", true));

            // Making the member eligible on the server shows only once the page is opened again.
            State.Find(2).eligibleForTest = true;
            app.Do("back");
            OpenMyData(app);
            Assert.Contains("Testni prikaz", app.Text);
            Assert.Contains("Switch off", app.Text);
            // This member's switch shows off after the reset, while member 1's stored value is
            // left as it was.
            Assert.True(Preferences.Get("test_mode_m1", false));
        }

        [Fact]
        public void Leaving_the_programme_asks_then_suspends_the_member_who_is_signed_out_and_can_no_longer_sign_in()
        {
            using var app = AppHarness.SignedIn();
            OpenMyData(app, "Iščlanjenje iz programa");
            Assert.Contains("Iščlanjenjem gubite skupljeni bonus.", app.Text);
            app.Tap("Iščlani me");
            Assert.Contains("Jeste li sigurni da se želite iščlaniti?", app.Text);
            // Cancelling the confirmation leaves the member unsuspended on the server.
            app.Tap("Odustani");
            Assert.False(State.Find(1).suspended);

            app.Tap("Iščlani me");
            // The second match is the confirmation's button, since the page's own button shows the
            // same text.
            app.Tap("Iščlani me", 2);
            Assert.Contains("page SignInPage", app.Text);
            Assert.Contains("Uspješno ste se iščlanili iz programa.", app.Text);
            Assert.True(State.Find(1).suspended);
            // No reason is typed on the way out, so the stored reason is an empty string.
            Assert.Equal("", State.Find(1).suspendReason);
            Assert.DoesNotContain(State.tokens.Values, t => t.memberId == 1);

            app.Tap("Zatvori");
            // Only the password is typed, into the second entry of the sign-in page.
            app.Type("Entry", AppHarness.IVAN_PASSWORD, 2);
            app.Tap("Prijavi me");
            Assert.Contains("Vaše članstvo u programu je ugašeno.", app.Text);
            // The refused sign-in leaves the server with no token at all.
            Assert.Empty(State.tokens);
        }
    }
}
