// Tests of registration, the questionnaire engine, forced completion, edit profile and change password.
using System;
using System.Linq;
using LoyaltyServer;
using Xamarin.Essentials;
using Xunit;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Tests
{
    public class MemberProfileTests
    {
        /// <summary>
        /// NEW_CARD is a free card on the seeded server, and registration takes it off freeCards;
        /// LUKA, MAJA and TOMISLAV each meet a different blocking prompt after sign-in.
        /// </summary>
        const string NEW_CARD = "10010000000086", LUKA = "10010000000055", MAJA = "10010000000062", TOMISLAV = "10010000000079";

        /// <summary>
        /// Reads the server's live member record, so assertions see what the app sent; Answer(id)
        /// gives the stored answer to a question id.
        /// </summary>
        static Member Member(string cardCode) => AppHarness.Server.State.FindCard(cardCode);

        /// <summary>The sign-in page's registration, its first step filled in as a new member would (the card left as given).</summary>
        static AppHarness FirstStep(string cardCode, string password = "Novi2024A", string confirmation = "Novi2024A")
        {
            // Starts a fresh app that is not signed in and returns it undisposed, so the caller
            // owns disposal.
            var app = AppHarness.Start();
            app.Tap("Label \"Registracija\"");
            // Entries 1 to 6 are card, first name, last name, e-mail, password and confirmation;
            // an empty or null value leaves its entry untouched, so the card can stay blank.
            foreach (var (nth, text) in new[] { (1, cardCode), (2, "Nina"), (3, "Novak"), (4, "nina.novak@example.hr"), (5, password), (6, confirmation) })
            {
                if (!string.IsNullOrEmpty(text))
                    app.Type("Entry", text, nth);
            }
            // The date picker takes dd.MM.yyyy, the same form the server keeps for question 3.
            app.Type("DatePicker", "05.05.1990");
            // The two check boxes are the program rules and the privacy rules; the first step
            // fails while either one is unticked.
            app.Tap("CheckBox");
            app.Tap("CheckBox", 2);
            return app;
        }

        /// <summary>The profile page, reached through the menu's "Moji podaci".</summary>
        static void OpenProfile(AppHarness app)
        {
            // The menu's "Moji podaci" leads to a page whose own "Moji podaci" label opens the
            // profile; "Promjena lozinke" sits on the same page.
            app.Tap(AppIconsFont.Menu);
            app.Tap("Moji podaci");
            app.Tap("Label \"Moji podaci\"");
        }

        [Fact]
        public void Registration_signs_the_new_member_in_on_its_first_step_saves_each_later_step_and_ends_in_the_member_root()
        {
            using var app = FirstStep(NEW_CARD);
            foreach (var shown in new[] { "Entry \"Nina\"", "DatePicker 05.05.1990", "Label \"Najmanje 8 znakova\"", "Potvrda lozinke", "CheckBox [x]" })
            {
                Assert.Contains(shown, app.Text);
            }
            // Submitting the first step creates the member, signs it in and moves straight to the
            // contact step with no way back.
            app.Tap("Registriraj me");
            Assert.Contains("SignUpPage \"Kontakt podaci\"", app.Text);
            Assert.DoesNotContain("Prethodni korak", app.Text);
            var member = Member(NEW_CARD);
            Assert.Equal("Novi2024A", member.password);
            // Questions 1 and 3 hold the name and birth date; the ticked check boxes 13 and 203
            // are stored as "1".
            Assert.Equal(new[] { "Nina", "05.05.1990", "1", "1" }, new[] { 1, 3, 13, 203 }.Select(member.Answer));
            Assert.DoesNotContain(NEW_CARD, AppHarness.Server.State.freeCards);

            // The picker's "Ženski" is stored as "Ž" under question 9, and entry 4 on this step is
            // the town, question 8.
            app.Type("Picker", "Ženski");
            app.Type("Entry", "Zagreb", 4);
            app.Tap("Sljedeći korak");
            Assert.Contains("SignUpPage \"Kućanstvo\"", app.Text);
            Assert.Equal(new[] { "Zagreb", "Ž" }, new[] { 8, 9 }.Select(member.Answer));

            // The household size shows as many birth years; the inverted check box is sent the other way round.
            Assert.DoesNotContain("Godina rođenja", app.Text);
            // A household size of 2 shows one birth-year entry, for the second person.
            app.Type("Picker", "2");
            Assert.Contains("Godina rođenja 2. člana", app.Text);
            Assert.DoesNotContain("Godina rođenja 3. člana", app.Text);
            app.Type("Entry", "1988");
            // This check box is question 12, which is stored inverted: ticking it sends "0".
            app.Tap("CheckBox");
            // Going back a step and forward again loses none of the household answers checked at
            // the end.
            app.Tap("Prethodni korak");
            Assert.Contains("SignUpPage \"Kontakt podaci\"", app.Text);
            app.Tap("Sljedeći korak");
            app.Tap("Završi");
            Assert.Contains("tab HomePage", app.Text);
            Assert.Contains("Nina Novak", app.Text);
            Assert.DoesNotContain("popup:", app.Text);
            Assert.Equal(new[] { "2", "1988", "0" }, new[] { 64, 65, 12 }.Select(member.Answer));
        }

        [Fact]
        public void Registration_shows_the_local_rules_and_the_servers_errors_on_their_questions_and_without_a_card_gets_a_new_one()
        {
            var app = AppHarness.Start();
            app.Tap("Label \"Registracija\"");
            app.Tap("Registriraj me");
            foreach (var message in new[] { "Upišite ime", "Upišite prezime", "Upišite e-mail adresu", "Upišite lozinku", "Morate prihvatiti pravila programa", "Morate prihvatiti pravila privatnosti" })
            {
                Assert.Contains($"Label \"{message}\"", app.Text);
            }
            Assert.Contains("Label \"Upišite datum rođenja\"", app.Text);
            // Entry 2 is the first name, 4 the e-mail and 5 the password; each value breaks a
            // different rule, and a given password makes its empty confirmation required.
            app.Type("Entry", "N", 2);
            app.Type("Entry", "nina@", 4);
            app.Type("Entry", "novi2024", 5);
            app.Tap("Registriraj me");
            foreach (var message in new[] { "Ime ima 2 do 40 znakova", "Neispravna e-mail adresa", "Lozinka ne zadovoljava sigurnosne standarde", "Podatak je obavezan" })
            {
                Assert.Contains($"Label \"{message}\"", app.Text);
            }
            // Disposed by hand because the test goes on with a second app.
            app.Dispose();

            // A check box ticked and unticked is unanswered again.
            using var taken = FirstStep(AppHarness.IVAN, confirmation: "Novi2024B");
            // Unticks the privacy box that FirstStep ticked; together with the mismatched
            // confirmation, two local errors stop the submit.
            taken.Tap("CheckBox", 2);
            taken.Tap("Registriraj me");
            Assert.Contains("Label \"Lozinke se razlikuju\"", taken.Text);
            Assert.Contains("Label \"Morate prihvatiti pravila privatnosti\"", taken.Text);
            // Counted before the server is reached, so the refusal can be shown to add no member.
            var members = AppHarness.Server.State.members.Count;

            taken.Tap("CheckBox", 2);
            taken.Type("Entry", "Novi2024A", 6);
            taken.Tap("Registriraj me");
            Assert.Contains("SignUpPage \"Registracija\"", taken.Text);
            // IVAN's card is already registered, so the server's refusal shows on the card
            // question and the page stays on the first step.
            Assert.Contains("Label \"Kartica ne postoji ili je već registrirana.\"", taken.Text);
            Assert.Equal(members, AppHarness.Server.State.members.Count);

            // The close-circle glyph clears the card entry; without a card, the server registers
            // the member and issues a single new card whose code starts with 2001.
            taken.Tap(AppIconsFont.CloseCircle);
            taken.Tap("Registriraj me");
            Assert.Contains("SignUpPage \"Kontakt podaci\"", taken.Text);
            var member = AppHarness.Server.State.members.Last();
            Assert.Equal("Nina", member.Answer(1));
            Assert.StartsWith("2001", member.cards.Single().cardCode);
        }

        [Fact]
        public void The_questionnaire_rules_give_their_messages_and_answers_go_out_in_the_helpers_formats()
        {
            using var app = AppHarness.Start();
            // Questionnaires come straight from the service client: 108 is registration (prepared
            // with the extra true argument here and without it for the loaded profile below), 202
            // the club profile and 201 the children.
            var client = DependencyServiceHelper.QuestionnaireServicesClient;
            var registration = new QuestionnaireViewModel();
            new QuestionnaireHelper(client.GetQuestionnairesAsync(108).Result.Single(), true).PrepareViewModel(registration);
            var club = new QuestionnaireViewModel();
            new QuestionnaireHelper(client.GetQuestionnairesAsync(202).Result.Single()).PrepareViewModel(club);
            var children = new QuestionnaireViewModel();
            new QuestionnaireHelper(client.GetQuestionnairesAsync(201).Result.Single()).PrepareViewModel(children);

            // Sets one item's answer, validates only that item and returns its message, where null
            // means valid; cross-item rules read the other items' current answers, so the order of
            // calls below matters.
            string Check(QuestionnaireViewModel questionnaire, int id, string answer)
            {
                var item = questionnaire.Items.Single(x => x.Id == id);
                item.Answer = answer;
                item.Validate();
                return item.AnswerValidationMessage;
            }

            Assert.Equal("Upišite ime", Check(registration, 1, ""));
            Assert.Equal("Ime ima 2 do 40 znakova", Check(registration, 1, "N"));
            Assert.Null(Check(registration, 1, "Nina"));
            // The card question 15 may stay empty, but a given code needs 14 to 19 digits.
            Assert.Equal("Broj kartice ima 14 do 19 znamenki", Check(registration, 15, "123"));
            Assert.Null(Check(registration, 15, ""));
            // Birth date 3 must lie at least 16 years back; dates arrive here as yyyy-MM-dd.
            Assert.Equal("Morate imati barem 16 godina", Check(registration, 3, "2015-01-01"));
            Assert.Null(Check(registration, 3, "1990-05-05"));
            Assert.Equal("Upišite ispravnu godinu", Check(registration, 65, "1850"));
            Assert.Equal("Upišite ispravnu godinu", Check(registration, 65, "godina"));
            Assert.Null(Check(registration, 65, "1988"));
            Assert.Null(Check(registration, 7, "10000"));
            Assert.Equal("Upišite mjesto", Check(registration, 8, ""));
            // REQUIREDOR: the phone or the e-mail; REQUIREDWITH: the confirmation once the password is given.
            Check(registration, 4, "");
            Assert.Equal("Upišite mobitel ili e-mail", Check(registration, 5, ""));
            Check(registration, 4, "nina@example.hr");
            Assert.Null(Check(registration, 5, ""));
            // The confirmation item -1030 belongs to password question 30.
            Assert.Null(Check(registration, -1030, null));
            Check(registration, 30, "Novi2024A");
            Assert.Equal("Podatak je obavezan", Check(registration, -1030, ""));
            Assert.Equal("Lozinke se razlikuju", Check(registration, -1030, "Novi2024B"));
            Assert.Null(Check(registration, -1030, "Novi2024A"));
            // OPTIONALXOR: one contact at most; LENGTHBOUNDS with only a maximum.
            Assert.Null(Check(club, 316, "0911234567"));
            Check(club, 317, "nina@example.hr");
            // The conflict shows on the second contact, 317, because 316 already has an answer.
            Assert.Equal("Upišite samo jedan kontakt", club.Items.Single(x => x.Id == 317).AnswerValidationMessage);
            Assert.Null(Check(club, 317, ""));
            Assert.Equal("Najviše 30 znakova", Check(club, 312, new string('x', 31)));
            Assert.Null(Check(club, 312, "x"));
            // The child's birth date 302 must be under 14 years; the name 303 becomes required
            // only once 304 has an answer.
            Assert.Equal("Dijete mora biti mlađe od 14 godina", Check(children, 302, "2005-01-01"));
            Assert.Null(Check(children, 303, ""));
            Check(children, 304, "2015-01-01");
            Assert.Equal("Upišite ime djeteta", Check(children, 303, ""));

            // A group is invalid while any item is; it names the first invalid item to scroll to.
            var household = registration.Groups[2];
            // Group 2 holds the birth-year item 66, so clearing the bad year makes the group valid
            // again.
            Check(registration, 66, "1850");
            Assert.False(registration.ValidateGroup(household));
            Check(registration, 66, "");
            Assert.True(registration.ValidateGroup(household));

            // Check boxes go as "1"/"0" (inverted the other way round), dates as dd.MM.yyyy; the password confirmation stays here.
            Check(registration, 13, "1");
            Check(registration, 203, null);
            Check(registration, 12, "1");
            // ExtractItemValues builds the id-to-value map that goes to the server.
            var sent = registration.Helper.ExtractItemValues(registration);
            // Ticked 13 gives "1", unanswered 203 gives "0", the ticked inverted box 12 gives "0",
            // and the birth date 1990-05-05 set above gives 05.05.1990.
            Assert.Equal(new[] { "1", "0", "0", "05.05.1990" }, new[] { 13, 203, 12, 3 }.Select(id => sent[id]));
            Assert.False(sent.ContainsKey(-1030));
            Check(club, 315, null);
            Assert.Equal("0", club.Helper.ExtractItemValues(club)[315]);

            // Loaded answers: a stored "0" of an inverted check box shows checked, the household size shows its persons.
            var profile = new QuestionnaireViewModel();
            new QuestionnaireHelper(client.GetQuestionnairesAsync(108).Result.Single()).PrepareViewModel(profile,
                new System.Collections.Generic.Dictionary<int, string> { { 12, "0" }, { 64, "1" } });
            Assert.Equal("1", profile.Items.Single(x => x.Id == 12).Answer);
            // A household size of 1 makes the first birth-year item, 65, available and the second,
            // 66, not.
            Assert.Equal(new[] { true, false }, profile.Items.Where(x => x.Id == 65 || x.Id == 66).Select(x => x.IsAvailable));
        }

        [Fact]
        public void After_sign_in_an_expired_password_an_incomplete_profile_or_club_profile_each_stops_the_member_on_its_page()
        {
            using (var luka = AppHarness.SignedIn(LUKA, "Luka2024A"))
            {
                Assert.Contains("Label \"Istekla lozinka\"", luka.Text);
                // The expired-password prompt can't be put off, and back leaves it open.
                Assert.DoesNotContain("Kasnije", luka.Text);
                luka.Do("back");
                Assert.Contains("Istekla lozinka", luka.Text);
                luka.Tap("Promijeni lozinku");
                // The change page is pushed over the sign-in page with no back arrow, so changing
                // the password is the only way on.
                Assert.Contains("SignInPage \"Prijava\" > ChangePasswordPage", luka.Text);
                Assert.DoesNotContain(AppIconsFont.ArrowLeft, luka.Text);
                // Entries 1 to 3 are the current, new and repeated password.
                luka.Type("Entry", "Luka2024A");
                luka.Type("Entry", "Luka2025B", 2);
                luka.Type("Entry", "Luka2025B", 3);
                luka.Tap("Label \"Promijeni lozinku\"");
                Assert.Contains("Uspješno ste promijenili lozinku.", luka.Text);
                luka.Tap("Zatvori");
                Assert.Contains("tab HomePage", luka.Text);
                Assert.DoesNotContain("popup:", luka.Text);
                Assert.False(Member(LUKA).requirePasswordChange);
            }

            using (var maja = AppHarness.SignedIn(MAJA, "Maja2024A"))
            {
                Assert.Contains("Label \"Vaš profil\"", maja.Text);
                maja.Tap("Uredi profil");
                Assert.Contains("SignInPage \"Prijava\" > ProfilePage", maja.Text);
                // Saving the profile as loaded fails and jumps to the contact step, where the town
                // is required.
                maja.Tap("Spremi");
                Assert.Contains("ProfilePage \"Kontakt podaci\"", maja.Text);
                Assert.Contains("Label \"Upišite mjesto\"", maja.Text);
                maja.Type("Entry", "Split", 4);
                maja.Tap("Spremi");
                maja.Tap("Zatvori");
                Assert.Contains("tab HomePage", maja.Text);
                Assert.DoesNotContain("popup:", maja.Text);
                // The town is saved, and the stored birth date is sent back unchanged.
                Assert.Equal(new[] { "Split", "30.01.1995" }, new[] { 8, 3 }.Select(Member(MAJA).Answer));
            }

            var tomislav = AppHarness.SignedIn(TOMISLAV, "Tomo2024A");
            // TOMISLAV's prompt is about the child club profile, which opens with the stored
            // child's name loaded.
            Assert.Contains("Label \"Dječji klub\"", tomislav.Text);
            Assert.Contains("Molimo, dopunite profil.", tomislav.Text);
            tomislav.Tap("Uredi profil");
            Assert.Contains("SignInPage \"Prijava\" > ClubProfilePage \"Dječji klub\"", tomislav.Text);
            Assert.Contains("Entry \"Lana\"", tomislav.Text);
            tomislav.Dispose();

            // The next member on the phone isn't asked about the club of the one before.
            using var ivan = AppHarness.SignedIn();
            Assert.Contains("tab HomePage", ivan.Text);
            Assert.DoesNotContain("popup:", ivan.Text);
        }

        [Fact]
        public void On_the_tabs_the_prompt_can_be_put_off_three_times_once_a_day()
        {
            // Ivan's profile misses its town when he comes back to the app.
            var app = AppHarness.SignedIn();
            // Removing town 8 on the server makes the profile incomplete at the next start.
            Member(AppHarness.IVAN).answers.Remove(8);
            // Each pass restarts, sees the prompt and puts it off; a same-day restart then shows
            // nothing, and the stamp is moved a day back. On the third pass the loop stops before
            // that, so the restart after the third put-off shows the prompt again, now without
            // Kasnije.
            for (var day = 1; day <= 3; day++)
            {
                // Restart returns the harness to use from then on, hence the reassignment.
                app = app.Restart();
                Assert.Contains("tab HomePage", app.Text);
                Assert.Contains("Label \"Vaš profil\"", app.Text);
                app.Tap("Kasnije");
                Assert.DoesNotContain("popup:", app.Text);
                app = app.Restart();
                if (day == 3)
                    break;
                Assert.DoesNotContain("popup:", app.Text);
                // Moves the stored last-dismiss time back one day, as if the next start came a day
                // later.
                Preferences.Set("NaggingHelper.LastDismissStamp", DateTime.Now.AddDays(-1).Ticks);
            }
            Assert.Contains("Label \"Vaš profil\"", app.Text);
            Assert.DoesNotContain("Kasnije", app.Text);
            app.Tap("Uredi profil");
            Assert.Contains("ProfilePage \"Registracija\"", app.Text);
            app.Dispose();
        }

        [Fact]
        public void Edit_profile_loads_the_members_answers_and_a_saved_change_is_on_the_server_at_the_next_load()
        {
            using var app = AppHarness.SignedIn();
            OpenProfile(app);
            // The profile uses the registration questionnaire, loaded with the member's answers.
            Assert.Contains("ProfilePage \"Registracija\"", app.Text);
            foreach (var shown in new[] { "Entry \"Ivan\"", "Entry \"Horvat\"", "DatePicker 12.03.1985", "Entry \"ivan.horvat@example.hr\"" })
            {
                Assert.Contains(shown, app.Text);
            }
            // The password and consent questions are left out of the profile.
            Assert.DoesNotContain("Lozinka", app.Text);
            Assert.DoesNotContain("Prihvaćam", app.Text);
            app.Type("Entry", "Horvat-Kos", 2);
            // Each chevron moves one step, so two reach the household step.
            app.Tap(AppIconsFont.ChevronRight);
            app.Tap(AppIconsFont.ChevronRight);
            Assert.Contains("ProfilePage \"Kućanstvo\"", app.Text);
            Assert.Contains("Entry \"2015\"", app.Text);
            // Ticks the inverted question 12, so the server stores "0".
            app.Tap("CheckBox");
            app.Tap("Spremi");
            Assert.Contains("Promjene su uspješno spremljene.", app.Text);
            app.Tap("Zatvori");
            var ivan = Member(AppHarness.IVAN);
            Assert.Equal(new[] { "Horvat-Kos", "12.03.1985", "0" }, new[] { 2, 3, 12 }.Select(ivan.Answer));

            app.Do("back");
            // Reopening reloads the answers from the server.
            app.Tap("Label \"Moji podaci\"");
            Assert.Contains("Entry \"Horvat-Kos\"", app.Text);
            // Saving unchanged sends the inverted box back as it loaded, so question 12 stays "0".
            app.Tap("Spremi");
            app.Tap("Zatvori");
            Assert.Equal("0", ivan.Answer(12));
        }

        [Fact]
        public void Change_password_holds_the_policy_and_the_confirmation_and_the_new_password_signs_in()
        {
            using var app = AppHarness.SignedIn();
            app.Tap(AppIconsFont.Menu);
            app.Tap("Moji podaci");
            app.Tap("Promjena lozinke");
            Assert.Contains("ChangePasswordPage \"Promjena lozinke\"", app.Text);
            // Entries 1 to 3 are the old, new and repeated password; the messages appear while
            // typing, before any submit.
            app.Type("Entry", "Lozinka123");
            app.Type("Entry", "lozinka", 2);
            Assert.Contains("Label \"Lozinka ne zadovoljava sigurnosne standarde\"", app.Text);
            app.Type("Entry", "Lozinka456", 2);
            app.Type("Entry", "Lozinka457", 3);
            Assert.Contains("Label \"Ponovljena lozinka se razlikuje\"", app.Text);
            // While the mismatch is shown, submitting leaves the server password as it was.
            app.Tap("Label \"Promijeni lozinku\"");
            Assert.Equal(AppHarness.IVAN_PASSWORD, Member(AppHarness.IVAN).password);

            app.Type("Entry", "Lozinka456", 3);
            app.Tap("Label \"Promijeni lozinku\"");
            Assert.Contains("Uspješno ste promijenili lozinku.", app.Text);
            app.Tap("Zatvori");
            Assert.Equal("Lozinka456", Member(AppHarness.IVAN).password);

            // Two backs return to the tabs; the member then signs out and back in with the new
            // password.
            app.Do("back");
            app.Do("back");
            app.Tap(AppIconsFont.Menu);
            app.Tap("Odjava");
            app.Tap("Odjavi me");
            app.SignIn(AppHarness.IVAN, "Lozinka456");
            Assert.Contains("tab HomePage", app.Text);
        }
    }
}
