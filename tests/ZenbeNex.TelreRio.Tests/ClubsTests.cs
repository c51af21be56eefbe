/*
 * Drives the clubs and prize-games screens through AppHarness as a signed-in member and checks
 * results both in the rendered screen text and in the server's stored state for that card. Open
 * reaches a page through the main menu, and Listed reads the order of the clubs from their image
 * file names. Ivan looks up the default card's member record again on each use, so it sees what
 * the app has changed. Several tests edit Server.State before acting, such as a form group or a
 * club's eligibility, to steer what the app is sent, and the next AppHarness.Start reseeds it.
 */
using System.Linq;
using MiriRo.ServiceClients.Models;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class ClubsTests
    {
        static LoyaltyServer.Member Ivan => AppHarness.Server.State.FindCard(AppHarness.IVAN);

        /// <summary>A page of the main menu.</summary>
        static string Open(AppHarness app, string menuItem)
        {
            // The main menu opens from the AppMaterialContentButton, and the text returned is the
            // chosen item's page.
            app.Tap("AppMaterialContentButton");
            return app.Tap(menuItem);
        }

        /// <summary>The clubs' images in the order the list shows them.</summary>
        static string[] Listed(AppHarness app) =>
            app.Text.Split('\n').Where(l => l.Contains("Image https")).Select(l => l.Substring(l.LastIndexOf('/') + 1).Trim()).ToArray();

        [Fact]
        public void A_member_joins_a_club_from_the_list_after_its_groups_are_validated()
        {
            using var app = AppHarness.SignedIn();
            Open(app, "Klubovi");
            // Before joining, klub-2 is listed ahead of klub-1.
            Assert.Equal(new[] { "klub-2.png", "klub-1.png" }, Listed(app));
            app.Tap("klub-1");
            // Joining with the child's name left empty is refused with a message asking for it.
            Assert.Contains("Upišite ime djeteta", app.Tap("Učlani me"));
            app.Type("Entry", "Lana");
            app.Type("DatePicker", "01.05.2018");
            // After the second refusal the form has moved to the second of its two positions,
            // where the missing acceptance is.
            Assert.Contains("Morate prihvatiti pravila kluba", app.Tap("Učlani me"));
            Assert.Contains("position 2/2", app.Text);
            app.Tap("CheckBox");
            app.Tap("CheckBox", 2);
            Assert.Contains("Uspješno ste se učlanili.", app.Tap("Učlani me"));
            app.Tap("Zatvori");
            // Once the member has joined, the form offers saving instead of joining.
            Assert.Contains("Spremi", app.Text);

            var membership = Ivan.clubs[1];
            // The server stored the membership with status 82 and the answers by question id, with
            // the date kept in the dd.MM.yyyy form it was typed in.
            Assert.Equal((82, "Lana", "01.05.2018"), (membership.statusId, membership.answers[301], membership.answers[302]));
            app.Do("back");
            // The list is loaded again on return and now puts klub-1 first.
            Assert.Equal(new[] { "klub-1.png", "klub-2.png" }, Listed(app));
        }

        [Fact]
        public void Joining_the_club_that_the_sign_in_prompt_asks_for_goes_on_to_home_and_is_not_asked_again()
        {
            // There is no using here because app is reassigned by Restart, which disposes the old
            // harness itself, so the last harness is disposed by hand at the end.
            var app = AppHarness.SignedIn("10010000000079", "Tomo2024A");
            app.Tap("Uredi profil");
            app.Type("DatePicker", "15.03.2020");
            app.Tap("Učlani me");
            app.Tap("CheckBox");
            app.Tap("CheckBox", 2);
            Assert.Contains("Uspješno ste se učlanili.", app.Tap("Učlani me"));
            app.Tap("Zatvori");
            Assert.Contains("tab HomePage", app.Text);
            Assert.DoesNotContain("popup:", app.Text);
            // Restart keeps the phone's data and the server's state, so no popup afterwards means
            // the prompt is not asked again.
            app = app.Restart();
            Assert.DoesNotContain("popup:", app.Text);
            app.Dispose();
        }

        [Fact]
        public void A_repeated_section_is_added_validated_with_its_pair_and_removed_with_its_answers()
        {
            using var app = AppHarness.SignedIn();
            // A section that the server sends empty is left out.
            var group = AppHarness.Server.State.Form(201).groups.First();
            // Appends an empty SECTION-BEGIN and SECTION-END pair to form 201's first group, which
            // the app must leave out when it builds the form.
            group.items = group.items.Concat(new[] { new QuestionnaireItemModel { controlType = "SECTION-BEGIN", question = "Prazno" }, new QuestionnaireItemModel { controlType = "SECTION-END" } }).ToList();
            Open(app, "Klubovi");
            app.Tap("klub-1");
            Assert.DoesNotContain("Prazno", app.Text);
            app.Type("Entry", "Lana");
            app.Type("DatePicker", "01.05.2018");
            // Dodaj adds a second copy of the repeated section, so its question label now shows
            // twice.
            Assert.Equal(2, app.Tap("Dodaj").Split('\n').Count(l => l.Contains("Label \"Ime djeteta\"")));
            // The name goes into the second copy, and that copy's birth date is left empty.
            app.Type("Entry", "Luka", 2);
            // The empty date in the second copy is refused, and the form goes back to its first
            // position.
            Assert.Contains("Upišite datum rođenja", app.Tap("Učlani me"));
            Assert.Contains("position 1/2", app.Text);

            // Ukloni removes the second copy, and Luka's name goes with it.
            app.Tap("Ukloni");
            Assert.DoesNotContain("Luka", app.Text);
            app.Tap("Učlani me");
            app.Tap("CheckBox");
            app.Tap("CheckBox", 2);
            app.Tap("Učlani me");
            // With the copy removed, the join still succeeds and question 303 is stored as an
            // empty string.
            Assert.Equal("", Ivan.clubs[1].answers[303]);
        }

        [Fact]
        public void A_member_saves_changed_answers_and_the_agreed_terms_stay_hidden()
        {
            using var app = AppHarness.SignedIn();
            Open(app, "Klubovi");
            app.Tap("klub-2");
            // Ivan already belongs to klub-2, so the terms he agreed to are not shown again.
            Assert.DoesNotContain("Prihvaćam pravila kluba", app.Text);
            // The first Entry's answer is changed and saved, and the server keeps it under
            // question 312.
            app.Type("Entry", "Max");
            Assert.Contains("Promjene su uspješno spremljene.", app.Tap("Spremi"));
            Assert.Equal("Max", Ivan.clubs[2].answers[312]);
        }

        [Fact]
        public void The_servers_refusal_of_an_answer_is_shown_on_its_question()
        {
            // This card has no clubs, as the last check confirms.
            using var app = AppHarness.SignedIn("10010000000031", "Marko2024A");
            Open(app, "Klubovi");
            app.Tap("klub-2");
            app.Type("Picker", "Mačka");
            app.Type("Entry", "ivan.horvat@example.hr", 4);
            app.Tap("CheckBox", 2);
            app.Tap("CheckBox", 3);
            // The refusal appears directly under the e-mail question, after its label and a
            // button, rather than as a general message.
            Assert.Matches(@"Label ""Kontakt e-mail""\s+\d+\. Button ""[^""]*""[^\n]*\s+\d+\. Label ""Ovaj e-mail već koristi drugi član kluba""", app.Tap("Učlani me"));
            Assert.DoesNotContain("Uspješno", app.Text);
            // Nothing was stored for this card after the refusal.
            Assert.Empty(AppHarness.Server.State.FindCard("10010000000031").clubs);
        }

        [Fact]
        public void A_member_leaves_a_club_through_the_link_in_its_profile()
        {
            using var app = AppHarness.SignedIn();
            Open(app, "Klubovi");
            app.Tap("klub-2");
            // The ovdje link in the club's profile opens the leaving page.
            Assert.Contains("ClubDeactivationPage", app.Tap("ovdje"));
            // The second element showing this text is the one tapped, and it asks for
            // confirmation.
            Assert.Contains("Jeste li sigurni da se želite iščlaniti iz kluba.", app.Tap("Želim se iščlaniti", 2));
            Assert.Contains("Uspješno ste se iščlanili.", app.Tap("Iščlani me"));
            app.Tap("Zatvori");
            Assert.DoesNotContain("ClubDeactivationPage", app.Text);
            Assert.Contains("Učlani me", app.Text);
            Assert.False(Ivan.clubs.ContainsKey(2));
            app.Do("back");
            Assert.Equal(new[] { "klub-1.png", "klub-2.png" }, Listed(app));
        }

        [Fact]
        public void A_member_enters_a_prize_game_and_its_answer_then_stays()
        {
            using var app = AppHarness.SignedIn();
            Open(app, "Nagradne igre");
            Assert.Equal(new[] { "klub-21.png", "klub-22.png" }, Listed(app));
            app.Tap("klub-21");
            app.Type("Entry", "1234");
            // An answer outside 0 to 1000 is refused, so 1234 fails and 12 later passes.
            Assert.Contains("Odgovor je između 0 i 1000", app.Tap("Želim sudjelovati"));
            app.Type("Entry", "12");
            app.Tap("CheckBox");
            app.Tap("CheckBox", 2);
            Assert.Contains("Uspješno ste se prijavili!", app.Tap("Želim sudjelovati"));
            app.Tap("Zatvori");
            // After entering, the answer stays on the profile and the entry button is gone.
            Assert.Contains("Entry \"12\"", app.Text);
            Assert.DoesNotContain("Želim sudjelovati", app.Text);
            Assert.Equal("12", Ivan.clubs[21].answers[320]);
        }

        [Fact]
        public void A_prize_game_opens_straight_away_when_it_is_the_only_one_or_its_club_is_given()
        {
            using var app = AppHarness.SignedIn();
            // A link with screenParam=22 opens that game's profile directly, without passing
            // through the list.
            Assert.Contains("PrizeGameProfilePage \"Ljetni zgoditak\"", app.Do("link miriro://app?screenId=64&screenParam=22"));
            Assert.DoesNotContain("PrizeGamesPage", app.Text);
            app.Do("back");

            // With club 22 made ineligible on the shared server state, only one game is left, so
            // the menu opens it directly.
            AppHarness.Server.State.clubs.Single(c => c.clubId == 22).eligible = false;
            Open(app, "Nagradne igre");
            Assert.Contains("PrizeGameProfilePage \"Zimska čarolija\"", app.Text);
            Assert.DoesNotContain("PrizeGamesPage", app.Text);
            app.Do("back");

            // A pull on the list that finds a single game opens it the same way.
            AppHarness.Server.State.clubs.Single(c => c.clubId == 22).eligible = true;
            // The list opens with both games, and one is then made ineligible, so the pull fetches
            // a single game and the app moves into its profile on the home tab.
            Open(app, "Nagradne igre");
            AppHarness.Server.State.clubs.Single(c => c.clubId == 22).eligible = false;
            Assert.Contains("navigation: TabbedPage \"Početna\" > PrizeGameProfilePage \"Zimska čarolija\"\n", app.Do($"pull {app.Number("Image https")}"));
        }
    }
}
