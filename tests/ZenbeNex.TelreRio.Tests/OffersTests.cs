// Tests of the offers jobs: list, filters, details, favourites and the in-store card.
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class OffersTests
    {
        /// <summary>The menu glyphs of the offers list's filter button and the in-store coupons button.</summary>
        const string FILTER = "\uE96D", COUPONS = "\uE963";

        /// <summary>Ivan signed in with his test view on, on the coupons list opened from the home tile, all its pages loaded.</summary>
        static AppHarness Coupons()
        {
            // The test preference is set before signing in, so the offers loaded at sign-in
            // already include the test coupon.
            var app = AppHarness.Start();
            Xamarin.Essentials.Preferences.Set("test_mode_m1", true);
            app.SignIn();
            app.Tap("Label \"Kuponi\"");
            // The first rendering shows only part of the list; Look lets the app fetch the rest
            // before any test reads it.
            Look(app);
            return app;
        }

        /// <summary>The screen again, once the app has done what the last rendering set off (a list's next page).</summary>
        static string Look(AppHarness app) => app.Do("network on");

        /// <summary>The lines of the screen's item N (1-based) of its first list.</summary>
        static string Item(AppHarness app, int n) =>
            Regex.Match(app.Text, $@"\. item {n}\n.*?(?=\. item {n + 1}\n|\n  \d)", RegexOptions.Singleline).Value;

        /// <summary>
        /// The text is escaped, so glyphs, brackets and quotes count literally; Count(app, ". item
        /// ") gives the number of cards on screen.
        /// </summary>
        static int Count(AppHarness app, string text) => Regex.Matches(app.Text, Regex.Escape(text)).Count;

        /// <summary>Taps the filter popup's chip: the last line showing its text, as the cards under the popup show the partners too.</summary>
        static string TapChip(AppHarness app, string shown) => app.Tap(shown, Count(app, shown));

        /// <summary>Ivan's saved coupons as the server holds them.</summary>
        static string[] Favorites() => AppHarness.Server.State.members.First(m => m.memberId == 1).favorites.OrderBy(x => x).ToArray();

        [Fact]
        public void The_coupons_and_news_lists_show_the_members_offers_in_cards_ten_at_a_time()
        {
            // All twelve cards are on screen, so the list's later page was fetched too.
            using var app = Coupons();
            Assert.Contains("OffersListPage \"Kuponi (12)\"", app.Text);
            Assert.Equal(12, Count(app, ". item "));
            Assert.Equal(12, Count(app, "Label \"Vrijedi do: "));
            var first = Item(app, 1);
            // The first card's marks: new, the partner's icon and name, a start date formatted
            // from the server's first offer, the title, the value, and the saved button.
            foreach (var shown in new[] { "Frame [IsNew]", "partners/1-ikona.png", "\"Tržnica Jadran\"", $"\"{AppHarness.Server.State.offers[0].showValidFrom:dd.MM.yyyy}\"",
                "\"10 % na voće i povrće\"", "\"-10\"", "Button \"\uE911\" [IsFavorite]" })
            {
                Assert.Contains(shown, first);
            }
            // The fourth card is the test coupon, listed because the test view is on.
            Assert.Contains("AppMaterialContentView (tap) [IsTest]", Item(app, 4));
            Assert.DoesNotContain("[IsFavorite]", Item(app, 2));

            app.Do("back");
            app.Tap("Label \"Novosti\"");
            // News is a separate list of two, where only the first card is still new.
            Assert.Contains("OffersListPage \"Novosti (2)\"", app.Text);
            Assert.Contains("novost-3001.png", Item(app, 1));
            Assert.Contains("[IsNew]", Item(app, 1));
            Assert.DoesNotContain("[IsNew]", Item(app, 2));
        }

        [Fact]
        public void Filtering_by_a_partner_lists_only_its_coupons()
        {
            using var app = Coupons();
            app.Tap(FILTER);
            // The filter popup sits over the list, under a "popup:" heading of the screen text.
            Assert.Contains("popup:\n  page OffersFiltersPopupPage", app.Text);
            TapChip(app, "Tržnica Jadran");
            Assert.Contains("Label \"Tržnica Jadran\" [IsSelected]", app.Text);
            app.Tap("Filtriraj");
            Assert.Contains("OffersListPage \"Kuponi (8)\"", app.Text);
            // All eight cards carry partner 1's icon, so no other partner's coupon is listed.
            Assert.Equal(8, Count(app, "partners/1-ikona.png"));
        }

        [Fact]
        public void Filters_take_any_chosen_partner_any_chosen_category_both_together_and_one_other_chip()
        {
            using var app = Coupons();
            app.Tap(FILTER);
            TapChip(app, "Tržnica Jadran");
            TapChip(app, "Ljekarna Lavanda");
            app.Tap("Filtriraj");
            // Two partners widen the list: 10 coupons belong to either one.
            Assert.Contains("\"Kuponi (10)\"", app.Text);

            app.Tap(FILTER);
            // The popup keeps the last applied choice, so Ljekarna Lavanda is still selected.
            Assert.Contains("Label \"Ljekarna Lavanda\" [IsSelected]", app.Text);
            app.Tap("Zdravlje i ljepota");
            app.Tap("Filtriraj");
            // A category narrows the partner choice: 2 coupons match a chosen partner and the
            // category.
            Assert.Contains("\"Kuponi (2)\"", app.Text);

            app.Tap(FILTER);
            // Tapping a selected chip clears it; with both partners cleared and a second category
            // added, 3 coupons belong to either category.
            TapChip(app, "Tržnica Jadran");
            TapChip(app, "Ljekarna Lavanda");
            app.Tap("Gorivo");
            app.Tap("Filtriraj");
            Assert.Contains("\"Kuponi (3)\"", app.Text);

            app.Tap(FILTER);
            app.Tap("Zdravlje i ljepota");
            app.Tap("Gorivo");
            // The two other chips exclude each other: tapping Odabrano after Nepročitano leaves
            // only Odabrano selected, which keeps member 1's one saved coupon.
            app.Tap("Nepročitano");
            app.Tap("Odabrano");
            Assert.Contains("Label \"Odabrano\" [IsSelected]", app.Text);
            Assert.DoesNotContain("Label \"Nepročitano\" [IsSelected]", app.Text);
            app.Tap("Filtriraj");
            Assert.Contains("\"Kuponi (1)\"", app.Text);
            Assert.Contains("10 % na voće i povrće", Item(app, 1));

            // Saved coupons are a filter of coupons only; another tab lists its own type.
            app.Tap(FILTER);
            // The leading space and closing quote pick the text that ends in the word, not any
            // other text that merely holds it.
            app.Tap(" Ponude\"");
            Assert.Contains("Nepročitano", app.Text);
            Assert.DoesNotContain("Odabrano", app.Text);
            app.Tap("Filtriraj");
            // The Ponude tab lists its own three offers.
            Assert.Contains("OffersListPage \"Ponude (3)\"", app.Text);
        }

        [Fact]
        public void A_card_opens_its_details_and_moving_on_loads_the_next_ones_which_are_then_read()
        {
            using var app = Coupons();
            // A link with no scheme is appended to the server copy of coupon 1002 before its
            // details load.
            AppHarness.Server.State.offers.Single(o => o.audienceOfferId == 1002).offerMessage.content += "<p><a href=\"www.ljekarna-lavanda.example\">Ljekarne</a></p>";
            app.Tap("Dvostruki bonus");
            // Tapping the third card opens the carousel at 3 of 12.
            Assert.Contains("OffersCarouselPage \"Kupon (3/12)\"", app.Text);
            Assert.Contains("Dvostruki bonus na sve kozmetičke proizvode.", app.Text);
            // A link given without its scheme opens as a web address.
            app.Tap("Ljekarne");
            Assert.Equal("http://www.ljekarna-lavanda.example", Xamarin.Essentials.Launcher.OpenedUris.Last());
            Assert.Contains("Label \"x2\"", app.Text);
            // The partner's name is followed on the next line by a date in dd.MM.yyyy form.
            Assert.Matches(@"Label ""Ljekarna Lavanda""\n.*Label ""\d\d\.\d\d\.\d{4}""", app.Text);
            Assert.Contains("Image (BarcodeStreamImageSource)", app.Text);

            // Typing 4 into the carousel element moves it to the fourth coupon, the test one.
            app.Do($"type {app.Number("CarouselView")} 4");
            Assert.Contains("OffersCarouselPage \"Kupon (4/12)\"", app.Text);
            Assert.Contains("Kupon vidljiv u testnom prikazu.", app.Text);
            Assert.Contains("Label \"2900000010042\"", app.Text);
            // Both the coupon first shown and the next one are now recorded as read on the server.
            Assert.Subset(AppHarness.Server.State.members.First(m => m.memberId == 1).read, new[] { "1002/1", "1003/1" }.ToHashSet());

            app.Tap("Image (BarcodeStreamImageSource)");
            Assert.Contains("page BarcodePopupPage", app.Text);
            app.Do("back");
            app.Do("back");
            // Back on the list, cards 3 and 4 have lost their new mark, while card 5, never shown
            // in details, keeps it.
            Assert.DoesNotContain("[IsNew]", Item(app, 3));
            Assert.DoesNotContain("[IsNew]", Item(app, 4));
            Assert.Contains("[IsNew]", Item(app, 5));
        }

        [Fact]
        public void A_coupon_saved_in_the_list_is_saved_on_the_server_and_shown_so_in_the_details_and_in_store()
        {
            using var app = Coupons();
            // The third match of a button text is card 3's save button; saving it joins the
            // already saved 1001/1.
            app.Tap("Button \"", 3);
            Assert.Equal(new[] { "1001/1", "1002/1" }, Favorites());
            Assert.Contains("[IsFavorite]", Item(app, 3));

            app.Tap("Dvostruki bonus");
            Assert.Contains("Button \"\uE911\" [IsFavorite]", app.Text);
            app.Do("back");
            app.Do("back");
            app.Tap("tab InStorePage");
            // In store now pages through the card and the two saved coupons.
            Assert.Contains("position 1/3", app.Text);

            app.Tap("tab HomePage");
            app.Tap("Label \"Kuponi\"");
            app.Tap("Dvostruki bonus");
            // The detail page's save button now removes the coupon again.
            app.Tap("Button \"");
            Assert.Equal(new[] { "1001/1" }, Favorites());
            Assert.DoesNotContain("[IsFavorite]", app.Text);
            app.Do("back");
            // The list shows the removal too.
            Assert.DoesNotContain("[IsFavorite]", Item(app, 3));
        }

        [Fact]
        public void An_unreadable_cached_offers_entry_is_fetched_again()
        {
            using var app = AppHarness.Start();
            // What a sign-out during a load leaves: the member's offers entry holding nothing.
            MonkeyCache.FileStore.Barrel.Current.Add<object>("offers_basicdata-1", null, System.TimeSpan.FromMinutes(5));
            // Signing in must get past the null entry; the Kuponi tile shows the 11 coupons
            // fetched again.
            app.SignIn();
            // The count label follows on the next numbered line after the tile's title.
            Assert.Matches(@"Label ""Kuponi""\n *\d+\. Label ""11""", app.Text);
        }

        [Fact]
        public void Offline_a_favourite_says_so_and_details_stay_unloaded_and_unread()
        {
            using var app = Coupons();
            // Network off affects every request until the finally block turns it back on, even
            // when an assertion throws.
            app.Do("network off");
            try
            {
                app.Tap("Button \"", 3);
                // Saving fails with the connection message, and the server's saved set is
                // unchanged.
                Assert.Contains("Provjerite internetsku vezu i pokušajte ponovo.", app.Text);
                Assert.Equal(new[] { "1001/1" }, Favorites());
                app.Tap("Zatvori");

                app.Tap("Dvostruki bonus");
                // The carousel still opens at 3/12 from the list's data, but the details text
                // never arrives and the coupon is not marked read.
                Assert.Contains("\"Kupon (3/12)\"", app.Text);
                Assert.DoesNotContain("Dvostruki bonus na sve", app.Text);
                Assert.DoesNotContain("1002/1", AppHarness.Server.State.members.First(m => m.memberId == 1).read);
            }
            finally
            {
                app.Do("network on");
            }
        }

        [Fact]
        public void In_store_shows_the_card_then_each_saved_coupon_which_can_be_taken_out_and_opens_the_coupons()
        {
            // Signed in without the test view, so only the card and the one saved coupon are
            // paged.
            using var app = AppHarness.SignedIn();
            app.Tap("tab InStorePage");
            Assert.Contains("InStorePage \"U trgovini\"", app.Text);
            Assert.Contains("Label \"Moja kartica\"", app.Text);
            Assert.Contains("1001 00000 00017", app.Text);
            Assert.Contains("position 1/2", app.Text);

            // Moving to the second position shows that coupon with its barcode number and image.
            app.Do($"type {app.Number("CarouselView")} 2");
            Assert.Contains("Label \"Kupon (1/1)\"", app.Text);
            Assert.Contains("Label \"2900000010011\"", app.Text);
            Assert.Contains("Image (StreamImageSource)", app.Text);

            // Removing it in store empties the server's saved set and leaves only the card.
            app.Tap("Button \"\uE911\" [IsFavorite]");
            Assert.Empty(Favorites());
            Assert.Contains("Label \"Moja kartica\"", app.Text);
            Assert.Contains("position 1/1", app.Text);

            app.Tap(COUPONS);
            // The glyph button opens the coupons list, eleven without the test coupon.
            Assert.Contains("OffersListPage \"Kuponi (11)\"", app.Text);
        }
    }
}
