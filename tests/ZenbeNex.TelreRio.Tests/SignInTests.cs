/*
 * Drives the app through AppHarness and checks the results on both sides: in the fake
 * LoyaltyServer.State (issued tokens, logged events, member records, config entries) and in the
 * device stores SecureStorage and Preferences. AuthenticationContext holds the session the app
 * keeps after sign-in. Tests that reassign app with Restart dispose it explicitly rather than with
 * using.
 */
using System;
using System.Linq;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xunit;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// A second member's card number, used wherever a card other than AppHarness.IVAN is
        /// needed.
        /// </summary>
        const string MARKO = "10010000000031";

        static LoyaltyServer.State State => AppHarness.Server.State;

        static LoyaltyServer.Member Ivan => State.Find(1);

        /// <summary>
        /// Counts "version" events logged for member 1, so a rise shows that the app reported its
        /// version again.
        /// </summary>
        static int VersionReports => State.events.Count(e => e.kind == "version" && e.memberId == 1);

        [Fact]
        public void Sign_in_keeps_the_issued_session_and_reports_the_version_and_push_token()
        {
            using var app = AppHarness.SignedIn();

            Assert.Contains("tab HomePage", app.Text);
            Assert.Equal((1L, 1L), (AuthenticationContext.ApiMemberId, AuthenticationContext.ApiAccountId));
            // The token the app holds must be a live server token that belongs to member 1.
            Assert.Equal(1, State.tokens[AuthenticationContext.ApiToken].memberId);
            Assert.Equal(AuthenticationContext.ApiToken, SecureStorage.GetAsync("api_token").Result);
            Assert.Equal(1, VersionReports);
            Assert.Equal(CrossFirebasePushNotification.Current.Token, Ivan.messagingToken);
            Assert.True(Ivan.notificationsAllowed);
        }

        [Fact]
        public void A_token_left_in_the_preferences_moves_to_secure_storage_at_the_start()
        {
            var app = AppHarness.SignedIn();
            var token = AuthenticationContext.ApiToken;
            // Moves the token from secure storage into Preferences, so that the next start finds
            // it only in the old place.
            SecureStorage.Remove("api_token");
            Preferences.Set("api_token", token);

            app = app.Restart();
            Assert.Contains("tab HomePage", app.Text);
            Assert.Equal(token, SecureStorage.GetAsync("api_token").Result);
            // After the move, nothing of the token is left in Preferences.
            Assert.Null(Preferences.Get("api_token", (string)null));
            app.Dispose();
        }

        [Fact]
        public void Sign_in_refuses_a_missing_card_a_wrong_password_and_no_connection_and_runs_the_forced_completion_check()
        {
            using var app = AppHarness.Start();
            app.Tap("Prijavi me");
            Assert.Contains("Upišite broj kartice", app.Text);
            // The empty-card check stops the sign-in before any token is issued.
            Assert.Empty(State.tokens);

            app.Type("Entry", AppHarness.IVAN);
            app.Tap("Prijavi me");
            Assert.Contains("\"Neuspješna prijava\"", app.Text);
            Assert.Contains("Neispravan broj kartice ili lozinka.", app.Text);
            app.Tap("Zatvori");

            app.Type("Entry", "Lozinka12", 2);
            app.Tap("Prijavi me");
            Assert.Contains("Neispravan broj kartice ili lozinka.", app.Text);
            app.Tap("Zatvori");

            app.Type("Entry", AppHarness.IVAN_PASSWORD, 2);
            // The network is off only around the tap. It is turned back on before the asserts so
            // the later steps can connect.
            app.Do("network off");
            app.Tap("Prijavi me");
            app.Do("network on");
            Assert.Contains("Provjerite internetsku vezu", app.Text);
            Assert.Empty(State.tokens);
            app.Tap("Zatvori");

            // Luka's password has expired: he is signed in, but kept on the guest pages by the prompt.
            app.Type("Entry", "10010000000055");
            app.Type("Entry", "Luka2024A", 2);
            app.Tap("Prijavi me");
            Assert.Contains("Istekla lozinka", app.Text);
            Assert.DoesNotContain("tab HomePage", app.Text);
        }

        [Fact]
        public void Sign_out_asks_then_ends_the_session_and_the_history_gives_back_the_card()
        {
            using var app = AppHarness.SignedIn();
            var token = AuthenticationContext.ApiToken;
            app.Tap("icon Menu");
            app.Tap("Odjava");
            Assert.Contains("Jeste li sigurni da se želite odjaviti?", app.Text);
            app.Tap("Odjavi me");

            Assert.Contains("page SignInPage", app.Text);
            // Signing out revokes the token on the server, not only on the device.
            Assert.False(State.tokens.ContainsKey(token));
            Assert.Null(SecureStorage.GetAsync("api_token").Result);
            // A default of 0 comes back only if the stored member id was removed or reset to 0.
            Assert.Equal(0L, Preferences.Get("api_member_id", 0L));

            // Another card and a password are typed first, so that choosing from the history
            // visibly replaces them.
            app.Type("Entry", MARKO);
            app.Type("Entry", "x", 2);
            app.Tap("icon History");
            Assert.Contains("1001 00000 00017", app.Text);
            app.Tap("1001 00000 00017");
            // Choosing the listed card puts AppHarness.IVAN into the card Entry in place of MARKO,
            // and no Entry is left showing "*".
            Assert.Contains($"Entry \"{AppHarness.IVAN}\"", app.Text);
            Assert.DoesNotContain("Entry \"*\"", app.Text);
        }

        [Fact]
        public void A_refused_call_signs_out_without_asking()
        {
            using var app = AppHarness.SignedIn();
            // With every server token gone, the next call is refused. The app then signs out
            // directly, with no confirmation popup.
            State.tokens.Clear();
            app.Tap("Uštede");

            Assert.Contains("page SignInPage", app.Text);
            Assert.DoesNotContain("popup:", app.Text);
            Assert.False(AuthenticationContext.IsAuthenticated);
        }

        [Fact]
        public void A_scanned_card_fills_the_card_field_and_a_refused_camera_is_told()
        {
            using var app = AppHarness.Start();
            app.Tap("icon Barcode");
            Assert.Contains("page AppScannerPage", app.Text);
            app.Do("scan " + MARKO);
            Assert.Contains($"Entry \"{MARKO}\"", app.Text);

            // The variable is set only for this tap. The finally block clears it even if the tap
            // throws, so later tests see a working camera.
            Environment.SetEnvironmentVariable("MIRIRO_CAMERA", "denied");
            try
            {
                app.Tap("icon Barcode");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIRIRO_CAMERA", null);
            }
            Assert.Contains("odobriti pristup kameri", app.Text);
            Assert.DoesNotContain("AppScannerPage", app.Text);
        }

        [Fact]
        public void Forgotten_password_sets_the_new_password_and_signs_in()
        {
            using var app = AppHarness.Start();
            app.Tap("Nemate lozinku");
            app.Type("Entry", MARKO);
            app.Type("Entry", "Marko", 2);
            app.Type("Entry", "Kovačević", 3);
            app.Type("DatePicker", "23.11.1979");
            app.Type("Entry", "NovaLozinka9", 4);
            app.Type("Entry", "NovaLozinka9", 5);
            app.Tap("Promijeni lozinku");

            Assert.Contains("tab HomePage", app.Text);
            Assert.Contains("Marko Kovačević", app.Text);
            // The new password is stored on the server, and the sign-in that follows uses a token
            // for the same member.
            Assert.Equal("NovaLozinka9", State.FindCard(MARKO).password);
            Assert.Equal(State.FindCard(MARKO).memberId, State.tokens[AuthenticationContext.ApiToken].memberId);
        }

        [Fact]
        public void Forgotten_password_tells_each_missing_or_wrong_field_and_data_that_do_not_match()
        {
            using var app = AppHarness.Start();
            app.Tap("Nemate lozinku");
            app.Tap("Promijeni lozinku");
            // Submitting the empty form shows every required-field message at the same time.
            foreach (var message in new[] { "Upišite broj kartice", "Upišite ime", "Upišite prezime", "Upišite datum rođenja", "Upišite lozinku" })
            {
                Assert.Contains(message, app.Text);
            }

            app.Type("Entry", MARKO);
            app.Type("Entry", "Mirko", 2);
            app.Type("Entry", "Kovačević", 3);
            app.Type("DatePicker", "23.11.1979");
            app.Type("Entry", "novalozinka", 4);
            // Password rules are checked while typing, before the form is submitted.
            Assert.Contains("Lozinka ne zadovoljava sigurnosne standarde", app.Text);
            app.Type("Entry", "NovaLozinka9", 4);
            app.Type("Entry", "NovaLozinka8", 5);
            Assert.Contains("Ponovljena lozinka se razlikuje", app.Text);
            // A repeated password that differs blocks the submit, so no token is issued.
            app.Tap("Promijeni lozinku");
            Assert.Empty(State.tokens);

            // With matching passwords, the first name typed here differs from the one the
            // successful flow uses. The server refuses, and the stored password stays unchanged.
            app.Type("Entry", "NovaLozinka9", 5);
            app.Tap("Promijeni lozinku");
            Assert.Contains("Podaci se ne podudaraju s podacima člana.", app.Text);
            Assert.Equal("Marko2024A", State.FindCard(MARKO).password);
        }

        [Fact]
        public void The_version_is_reported_once_per_version_the_push_token_when_it_changes_the_notification_status_once_a_day()
        {
            var app = AppHarness.SignedIn();
            // A restart on the same version adds no report. Storing an older "app_version" makes
            // the next start see a change, so it reports once more.
            app = app.Restart();
            Assert.Equal(1, VersionReports);
            Preferences.Set("app_version", "0.9.0");
            app = app.Restart();
            Assert.Equal(2, VersionReports);

            var token = Ivan.messagingToken;
            // Resume runs its checks asynchronously, and WaitIdle lets them finish. Within the
            // same day the status is not sent again, so the field stays null and the token stays
            // the same.
            Ivan.notificationsAllowed = null;
            app.Head.Resume();
            app.Screen.WaitIdle();
            Assert.Equal(token, Ivan.messagingToken);
            Assert.Null(Ivan.notificationsAllowed);

            // The server asks for a new registration: the new token is sent.
            State.config.Single(c => c.key == "refreshToken").value = "true";
            // A stamp of 0 makes the last status send look long ago, so it is due again on this
            // resume.
            Preferences.Set("FirebaseMessagingHelper.NotificationStatusSendStamp", 0L);
            app.Head.Resume();
            app.Screen.WaitIdle();
            Assert.NotEqual(token, Ivan.messagingToken);
            Assert.Equal(CrossFirebasePushNotification.Current.Token, Ivan.messagingToken);
            Assert.True(Ivan.notificationsAllowed);
            app.Dispose();
        }
    }
}
