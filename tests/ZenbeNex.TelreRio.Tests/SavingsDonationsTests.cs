// Tests of the savings and donations jobs.
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class SavingsDonationsTests
    {
        /// <summary>
        /// Amounts are formatted the Croatian way, as the app shows them: 1234.5 becomes
        /// "1.234,50".
        /// </summary>
        static readonly CultureInfo HR = new CultureInfo("hr-HR");

        static string Money(decimal amount) => amount.ToString("N2", HR);

        /// <summary>Taps the first element of the popup that shows the text.</summary>
        static string TapInPopup(AppHarness app, string shown) =>
            app.Do("tap " + Regex.Match(app.Text.Substring(app.Text.IndexOf("popup:")), $@"(\d+)\. .*{Regex.Escape(shown)}").Groups[1].Value);

        /// <summary>The type 1 balance of account 1 as the server holds it.</summary>
        static decimal Balance() => AppHarness.Server.State.accounts[1].Where(i => i.paymentAccount.paymentAccountType.paymentAccountTypeId == 1).Sum(i => i.amount.Value);

        /// <summary>The member signed in, on the donation page of the campaign, reached through the main menu.</summary>
        static AppHarness Donation(string cardCode, string password, string campaign = "Zaklada Sunčani dom")
        {
            var app = AppHarness.SignedIn(cardCode, password);
            app.Tap("(icon Menu)");
            app.Tap("Donacije");
            // With no campaign given, the test stays on the donations list.
            if (campaign != null)
                app.Tap(campaign);
            return app;
        }

        [Fact]
        public void Savings_show_each_years_total_by_type_and_by_partner_and_a_tapped_partner_is_selected()
        {
            using var app = AppHarness.SignedIn();
            app.Tap("tab SavingsPage");
            // The expected figures come from the server's own transactions: account 1's
            // transactions with savings, grouped by year, newest first.
            var years = AppHarness.Server.State.transactions.Where(t => t.accountId == 1 && t.savings?.Any() == true)
                .GroupBy(t => t.transactionBasicData.transactionDate.Value.Year).OrderByDescending(g => g.Key).ToList();
            // At least two years are needed, so that switching between them is tested.
            Assert.True(years.Count > 1);
            foreach (var year in years)
            {
                // The newest year shows without a tap; each other year is chosen by its
                // "2023."-style chip.
                if (year != years[0])
                    app.Tap($"Label \"{year.Key}.\"");
                Assert.Contains($"Label \"Ukupna ušteda u {year.Key}.\"\n", app.Text);
                Assert.Matches($"AppMaterialContentButton \\(tap\\) \\[IsSelected\\]\n.*Label \"{year.Key}.\"", app.Text);
                var savings = year.SelectMany(t => t.savings);
                Assert.Contains($"Label \"{Money(savings.Sum(s => s.amount.Value))} EUR\"", app.Text);
                // A type's name and its total sit three lines apart on screen.
                foreach (var type in savings.GroupBy(s => s.name))
                    Assert.Matches($"Label \"{type.Key}\"\n(.*\n){{3}}.*Label \"{Money(type.Sum(s => s.amount.Value))} EUR\"", app.Text);
                foreach (var partner in year.GroupBy(t => t.transactionBasicData.partner.name))
                    Assert.Matches($"Label \"{partner.Key}\"\n.*Label \"{Money(partner.SelectMany(t => t.savings).Sum(s => s.amount.Value))} EUR\"", app.Text);
            }

            // Tapping a partner selects it alongside the year chip, giving two IsSelected marks;
            // tapping it again clears it.
            app.Tap("Label \"Ljekarna Lavanda\"");
            Assert.Matches("\\[IsSelected\\]\n.*\n.*Label \"Ljekarna Lavanda\"", app.Text);
            Assert.Equal(2, Regex.Matches(app.Text, "IsSelected").Count);
            app.Tap("Label \"Ljekarna Lavanda\"");
            Assert.Single(Regex.Matches(app.Text, "IsSelected"));
        }

        [Fact]
        public void A_donation_set_by_the_slider_and_buttons_is_posted_and_the_balance_and_totals_show_the_new_values()
        {
            // Starts on the list: 8,00 donated in all, 5,00 of it to this campaign.
            using var app = Donation(AppHarness.IVAN, AppHarness.IVAN_PASSWORD, null);
            Assert.Contains("Label \"Ukupan iznos donacija: 8,00 EUR\"", app.Text);
            Assert.Matches("Label \"Zaklada Sunčani dom\"\n.*\n.*Label \"Iznos donacija: 5,00 EUR\"", app.Text);
            app.Tap("Zaklada Sunčani dom");
            // Member 1 can give the whole type 1 balance, 48,75.
            Assert.Matches("Label \"Možete donirati\"\n.*Label \"48,75\"", app.Text);

            app.Type("Slider", "20.3");
            // The slider is set to 20,30 and the minus button takes off 0,01, leaving 20,29.
            app.Tap("(icon MinusThick)");
            Assert.Matches("Label \"Želim donirati\"\n.*Label \"20,29\"", app.Text);
            app.Tap("Doniraj");
            Assert.Contains("Label \"Donirat ćete 20,29 EUR.\"", app.Text);
            // The confirmation is tapped inside the popup, since the page shows a Doniraj button
            // too.
            TapInPopup(app, "Doniraj");
            Assert.Contains("Label \"Hvala na donaciji!\"", app.Text);
            // 48,75 − 20,29 leaves 28,46 on the server.
            Assert.Equal(28.46m, Balance());
            var posted = AppHarness.Server.State.transactions.Last().transactionBasicData;
            Assert.Equal((45, 101, 20.29m), (posted.transactionType.transactionTypeId.Value, posted.partner.partnerId.Value, posted.amount.Value));
            Assert.Matches("Label \"Možete donirati\"\n.*Label \"28,46\"", app.Text);
            // The campaign's total grows from 5,00 to 25,29, and after going back the overall
            // total grows from 8,00 to 28,29.
            Assert.Contains("Label \"Iznos donacija: 25,29 EUR\"", app.Text);

            TapInPopup(app, "Zatvori");
            app.Do("back");
            Assert.Contains("Label \"Ukupan iznos donacija: 28,29 EUR\"", app.Text);
        }

        [Fact]
        public void A_typed_amount_must_be_given_with_at_most_two_decimals_above_0_and_within_the_balance_and_can_be_cancelled()
        {
            using var app = Donation(AppHarness.IVAN, AppHarness.IVAN_PASSWORD);
            app.Tap("(icon Pencil)");
            // Each typed text and the message it must bring up: empty, three decimals, a dot as
            // separator, zero, and one cent above the balance.
            var rules = new[]
            {
                ("", "Unesite iznos"), ("12,505", "Unesite cijeli broj ili najviše dvije decimale"), ("1.5", "Unesite cijeli broj ili najviše dvije decimale"),
                ("0", "Unesite iznos veći od 0"), ("48,76", "Maksimalni iznos koji možete donirati: 48,75")
            };
            foreach (var (typed, message) in rules)
            {
                app.Type("Entry", typed);
                // The message sits under the Unesite iznos label, optionally after a button line,
                // and above Doniraj.
                Assert.Matches($"Label \"Unesite iznos\"\n(.*Button .*\n)?.*Label \"{message}\"\n.*\n.*Label \"Doniraj\"", app.Text);
            }
            // Tapping Doniraj with the last, too large amount shows the limit in a popup as well.
            app.Tap("Doniraj");
            Assert.Contains("Label \"Maksimalni iznos koji možete donirati: 48,75\"\n", app.Text.Substring(app.Text.IndexOf("popup:")));
            TapInPopup(app, "Zatvori");

            app.Type("Entry", "12,50");
            app.Tap("Doniraj");
            Assert.Contains("Label \"Donirat ćete 12,50 EUR.\"", app.Text);
            TapInPopup(app, "Odustani");
            Assert.DoesNotContain("popup:", app.Text);
            // Cancelling leaves the balance untouched.
            Assert.Equal(48.75m, Balance());
        }

        [Fact]
        public void A_refused_donation_shows_the_servers_reason_and_a_zero_balance_allows_none()
        {
            // This card signs in with the same password; the server refuses its donation, and the
            // popup shows the server's reason.
            using (var app = Donation("10010000000024", AppHarness.IVAN_PASSWORD))
            {
                app.Tap("Doniraj");
                TapInPopup(app, "Doniraj");
                Assert.Matches("Label \"Akcija neuspješna\"\n.*Label \"Kartica ne dozvoljava iskorištavanje.\"", app.Text);
                // Balance still reads account 1, which stays at 48,75.
                Assert.Equal(48.75m, Balance());
            }

            // A member with nothing to give sees 0,00 and a notice in place of the Doniraj button.
            using (var app = Donation("10010000000048", "Petra2024A"))
            {
                Assert.Matches("Label \"Možete donirati\"\n.*Label \"0,00\"\n.*\n.*Label \"Trenutno stanje vašeg računa ne dozvoljava donaciju\"", app.Text);
                Assert.DoesNotContain("Doniraj", app.Text);
            }
        }

        [Fact]
        public void With_a_single_campaign_the_donations_route_opens_it_in_place_of_the_list()
        {
            using var app = AppHarness.SignedIn();
            var campaigns = AppHarness.Server.State.partnerActions;
            var first = campaigns[0];
            // With the first campaign removed, the server lists one, and the route opens its page
            // straight away.
            campaigns.RemoveAt(0);
            app.Tap("(icon Menu)");
            app.Tap("Donacije");
            Assert.Contains("navigation: TabbedPage \"Početna\" > DonationPage \"Udruga Mali koraci\"\n", app.Text);
            Assert.Contains("Label \"Iznos donacija: 3,00 EUR\"", app.Text);
            app.Do("back");

            // A pull on the list that finds a single campaign opens it the same way.
            campaigns.Insert(0, first);
            // The list opens with both campaigns; one is removed only afterwards, so the pull
            // finds a single campaign.
            app.Tap("(icon Menu)");
            app.Tap("Donacije");
            campaigns.RemoveAt(0);
            // Do returns the screen after the pull, which is now on that campaign's page.
            Assert.Contains("navigation: TabbedPage \"Početna\" > DonationPage \"Udruga Mali koraci\"\n", app.Do($"pull {app.Number("Zaklada Sunčani dom")}"));
        }
    }
}
