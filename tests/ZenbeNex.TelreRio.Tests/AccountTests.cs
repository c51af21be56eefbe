// Tests of the home, card barcode, balances and transactions jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using FormsPlatform;
using LoyaltyServer;
using MiriRo.ServiceClients.Models;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Host;
using ZXing;
using ZXing.Common;

namespace ZenbeNex.TelreRio.Tests
{
    /// <summary>
    /// Every test starts from AppHarness.SignedIn, so the server is reseeded and the phone is
    /// empty. Expected texts are built from Server.State, and several tests change that state
    /// partway through to prove the app fetched the data again instead of reusing what it had.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Croatian number formatting uses a dot between thousands and a comma before decimals,
        /// which is how the app's labels read.
        /// </summary>
        static readonly CultureInfo HR = new CultureInfo("hr-HR");

        /// <summary>
        /// This gives two decimals in that culture, so 48.75m becomes "48,75" and 1234.5m would
        /// become "1.234,50", and expected amounts can be compared with label text directly.
        /// </summary>
        static string Money(decimal amount) => amount.ToString("N2", HR);

        /// <summary>The screen once it no longer changes: the app has done what each rendering set off (a list's next page).</summary>
        static string Look(AppHarness app)
        {
            string before;
            do
            {
                // Each pass renders through Do. A render that sets off more work, such as the
                // list's next page, changes the text, so the loop stops only when two renders in a
                // row are the same.
                before = app.Text;
                // Do waits for idle and renders after any command, which is all the loop needs
                // from this one.
                app.Do("network on");
            }
            while (app.Text != before);
            return app.Text;
        }

        /// <summary>Account 1's transactions as the server lists them: no child rows, newest first.</summary>
        static List<Tx> Transactions(Func<Tx, bool> where = null) => AppHarness.Server.State.transactions
            .Where(t => t.accountId == 1 && t.parentId == null && (where == null || where(t)))
            .OrderByDescending(t => t.transactionBasicData.transactionDate).ToList();

        /// <summary>The rows of the transaction list as shown: date, partner, reward.</summary>
        static List<string> Rows(string text) => Regex.Matches(text, @"Label ""(\d\d\.\d\d\.\d{4}\.)""\n.*Label ""([^""]*)""\n.*Label ""([^""]*)""")
            .Select(m => $"{m.Groups[1].Value} {m.Groups[2].Value} {m.Groups[3].Value}").ToList();

        /// <summary>Taps the first element of the popup that shows the text.</summary>
        static string TapInPopup(AppHarness app, string shown) =>
            app.Do("tap " + Regex.Match(app.Text.Substring(app.Text.IndexOf("popup:")), $@"(\d+)\. .*{Regex.Escape(shown)}").Groups[1].Value);

        /// <summary>
        /// Builds a row the way Rows joins it: the date with its trailing dot, the partner name,
        /// and the amount with its currency as one label, so a 12.5m payment in EUR ends in "12,50
        /// EUR". The paymentAmount must have a value.
        /// </summary>
        static string Row(Tx t) => $"{t.transactionBasicData.transactionDate:dd.MM.yyyy.} {t.transactionBasicData.partner.name} {Money(t.paymentAmount.Value)} {t.transactionBasicData.currencyCode}";

        /// <summary>Ivan on the account page with the first page of his transactions shown.</summary>
        static AppHarness Transactions(AppHarness app)
        {
            app.Tap("AccountBalanceHomeView");
            app.Tap("Prikaži transakcije");
            // Look lets the list load page after page until nothing more comes, so afterwards
            // every transaction is on screen and any of them can be tapped by its date.
            Look(app);
            return app;
        }

        [Fact]
        public void Home_shows_the_card_the_type_1_balance_the_banner_and_the_offer_tiles_and_a_pull_reloads_them()
        {
            using var app = AppHarness.SignedIn();
            // These are account 1's balance items as the server will send them, and the test adds
            // to them below so that a pull has something new to bring.
            var items = AppHarness.Server.State.accounts[1];
            Assert.Contains("Label \"1001 00000 00017\"", app.Text);
            Assert.Contains("Label \"Ivan Horvat\"", app.Text);
            Assert.Contains("Image (BarcodeStreamImageSource)", app.Text);
            // BONUS is the type 1 account only (not the additional 12,00 nor the employee 25,00), with its HRK amount.
            Assert.Matches("Label \"BONUS\"\n.*Label \"48,75\"\n.*Label \"EUR\"\n.*Label \"367,31\"\n.*Label \"HRK\"\n.*Label \"Popust za zaposlenike\"\n.*partners/1-ikona.png\n.*Label \"25,00\"", app.Text);
            // The employee item with its redeem-by date.
            Assert.Contains($"Label \"{items[2].paymentAccount.redeemValidTo:dd. MM. yyyy.}\"", app.Text);
            Assert.Contains("img/baner-", app.Text);
            Assert.Matches("Label \"Kuponi\"\n.*Label \"11\"(.|\n)*Label \"Ponude\"\n.*Label \"3\"(.|\n)*Label \"Novosti\"\n.*Label \"2\"", app.Text);
            // A card that can redeem shows no warning icon, and the next test signs in with one
            // that cannot.
            Assert.DoesNotContain("(icon Warning)", app.Text);

            // Adds 1.25 to the type 1 account by reusing items[0]'s paymentAccount, so after a
            // reload BONUS should read 50,00 and its HRK amount 376,73.
            items.Add(new AccountBalanceItemModel { paymentAccount = items[0].paymentAccount, amount = 1.25m });
            // The pull-to-refresh goes to the element on the first screen line showing BONUS.
            app.Do($"pull {app.Number("BONUS")}");
            Assert.Contains("Label \"50,00\"", app.Text);
            Assert.Contains("Label \"376,73\"", app.Text);
            // After a second item and a second pull, 51,25 proves the second pull also goes to the
            // server instead of keeping the first reload.
            items.Add(new AccountBalanceItemModel { paymentAccount = items[0].paymentAccount, amount = 1.25m });
            Assert.Contains("Label \"51,25\"", app.Do($"pull {app.Number("BONUS")}"));

            // A cached balance that reads back as null is dropped and fetched again at the next sign-in.
            app.Tap("AppMaterialContentButton");
            app.Tap("Odjava");
            app.Tap("Odjavi me");
            // The search covers every subfolder of this test's own data folder, which
            // AppHarness.Start created fresh, so only this phone's cached balances are rewritten.
            foreach (var file in Directory.GetFiles(Environment.GetEnvironmentVariable("MIRIRO_DATA_DIR"), "account_balance-*", SearchOption.AllDirectories))
            {
                var entry = JObject.Parse(File.ReadAllText(file));
                // The entry's JSON stays readable, and only its Data becomes null.
                entry["Data"] = null;
                File.WriteAllText(file, entry.ToString());
            }
            Assert.Contains("Label \"51,25\"", app.SignIn());
        }

        [Fact]
        public void A_card_that_cannot_redeem_shows_the_warning_and_its_notice()
        {
            // This is a second seeded card whose balance cannot be redeemed.
            using var app = AppHarness.SignedIn("10010000000024");
            app.Tap("(icon Warning)");
            Assert.Contains("popup:\n  page SimplePopupPage", app.Text);
            Assert.Contains("iskorištavanje BONUS eura trenutno nije moguće", app.Text);
            Assert.Contains("000 555 0100", app.Text);
        }

        /// <summary>What ZXing reads in a 24-bit BMP image.</summary>
        static Result Decode(Stream stream)
        {
            // The whole stream is copied first because the header fields are read at fixed byte
            // offsets.
            var bmp = new MemoryStream();
            stream.CopyTo(bmp);
            var b = bmp.ToArray();
            // These are standard BMP header fields: where the pixel data starts (byte 10), the
            // width (18) and the height (22).
            int offset = BitConverter.ToInt32(b, 10), width = BitConverter.ToInt32(b, 18), height = BitConverter.ToInt32(b, 22);
            // Each stored row is padded to a multiple of four bytes, so a width of 300 gives 900
            // bytes with no padding and a width of 301 gives 903 rounded up to 904.
            int stride = (width * 3 + 3) / 4 * 4;
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                Array.Copy(b, offset + (height - 1 - y) * stride, rgb, y * width * 3, width * 3);
            // BMP keeps each pixel as blue, green, red, so reading it as RGB24 swaps red and blue,
            // which changes nothing for black and white pixels.
            var source = new RGBLuminanceSource(rgb, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
            return new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
        }

        [Fact]
        public void Tapping_the_card_shows_its_code_128_barcode_at_full_brightness_until_closed_the_first_image_as_the_cached_one()
        {
            using var app = AppHarness.SignedIn();
            // The brightness is saved to check that closing the popup restores it.
            var brightness = ScreenBrightnessService.Brightness;
            app.Tap("Image (BarcodeStreamImageSource)");
            Assert.Contains("popup:\n  page BarcodePopupPage", app.Text);
            Assert.Matches("Label \"Moja kartica\"\n.*Image \\(BarcodeStreamImageSource\\)\n.*Label \"1001 00000 00017\"", app.Text);
            Assert.Equal(1f, ScreenBrightnessService.Brightness);

            // The popup's elements are read on the UI thread, and the top of the popup stack is
            // the barcode popup that was just opened.
            var image = TextPlatform.UiThread.Invoke(() => PopupNavigation.Instance.PopupStack.Last().Descendants().OfType<BarcodeCachedImage>().Single());
            var source = (BarcodeStreamImageSource)image.Source;
            // Stream is requested twice, and each result must decode to the card number as
            // CODE_128, so the second image carries the same barcode as the first.
            foreach (var drawn in new[] { "drawn", "cached" })
            {
                var barcode = Decode(source.Stream(CancellationToken.None).Result);
                Assert.Equal((AppHarness.IVAN, BarcodeFormat.CODE_128), (barcode.Text, barcode.BarcodeFormat));
            }

            app.Do("back");
            Assert.DoesNotContain("popup:", app.Text);
            Assert.Equal(brightness, ScreenBrightnessService.Brightness);
        }

        [Fact]
        public void The_account_page_shows_the_balances_and_the_transactions_twenty_at_a_time_newest_first()
        {
            using var app = AppHarness.SignedIn();
            app.Tap("AccountBalanceHomeView");
            Assert.Contains("AccountPage \"Transakcije\"", app.Text);
            Assert.Matches("Label \"BONUS\"\n.*Label \"48,75\"", app.Text);
            Assert.Contains("Label \"Dodatni račun\"\n", app.Text);
            Assert.Contains("Label \"12,00 EUR (90,41 HRK)\"", app.Text);
            Assert.Matches("Label \"Popust za zaposlenike\"(.|\n)*Label \"ODOBRENI POPUST\"\n.*Label \"10%\"\n(.|\n)*Label \"Uvjeti korištenja\"", app.Text);
            // The account page opens with the balances only and shows no rows until the list is
            // requested.
            Assert.Empty(Rows(app.Text));

            // Tapping the additional account's name opens a popup with its description.
            app.Tap("Label \"Dodatni račun\"");
            Assert.Contains("Label \"Dodatni bonus iz klubova, iskoristiv do kraja godine.\"", app.Text.Substring(app.Text.IndexOf("popup:")));
            app.Do("back");
            app.Tap("Uvjeti korištenja");
            Assert.Equal("https://www.miriro.example/uvjeti-zaposlenici", Xamarin.Essentials.Launcher.OpenedUris.Last());

            app.Tap("Prikaži transakcije");
            var all = Transactions();
            // Before Look, only the first page of twenty rows is shown, newest first as
            // Transactions() orders them.
            Assert.Equal(all.Take(20).Select(Row), Rows(app.Text));
            Assert.Equal(all.Select(Row), Rows(Look(app)));

            // The list's own pull-to-refresh reloads it.
            AppHarness.Server.State.transactions.Remove(all[0]);
            // The pull goes to the first list item, which is the element whose line shows ". item
            // 1".
            app.Do($"pull {app.Number(". item 1")}");
            Assert.Equal(all.Skip(1).Select(Row), Rows(Look(app)));
        }

        [Fact]
        public void The_filter_sends_the_chosen_partner_and_dates_and_the_list_shows_what_the_server_finds_or_no_results()
        {
            using var app = Transactions(AppHarness.SignedIn());
            // The range runs from eleven to three months back, and the InRange check below makes
            // sure the seed gives matches both inside and outside it.
            var from = DateTime.Today.AddMonths(-11);
            var to = DateTime.Today.AddMonths(-3);
            app.Tap("(icon Filter)");
            Assert.Contains("popup:\n  page TransactionsFiltersPopupPage", app.Text);
            TapInPopup(app, "Tržnica Jadran");
            // The date the picker shows (today, its maximum) can be picked too.
            Assert.Contains($"DatePicker {DateTime.Today:dd.MM.yyyy}", app.Type("DatePicker", DateTime.Today.ToString("dd.MM.yyyy"), 2));
            // The first DatePicker holds the start date and the second holds the end date, which
            // was set to today just before.
            app.Type("DatePicker", from.ToString("dd.MM.yyyy"));
            app.Type("DatePicker", to.ToString("dd.MM.yyyy"), 2);
            app.Tap("Filtriraj");
            // The range ends at the start of the day after to, so transactions at any time on the
            // end date count.
            var found = Transactions(t => t.transactionBasicData.partner.partnerId == 1
                && t.transactionBasicData.transactionDate >= from && t.transactionBasicData.transactionDate < to.AddDays(1));
            // Requiring at least two found and at least two left out proves that the filter
            // narrows the list rather than showing everything or nothing.
            Assert.InRange(found.Count, 2, Transactions().Count - 2);
            Assert.Equal(found.Select(Row), Rows(Look(app)));

            // The popup opens with the filter in force; another partner with nothing in the range.
            app.Tap("(icon Filter)");
            Assert.Contains($"DatePicker {from:dd.MM.yyyy}", app.Text);
            TapInPopup(app, "Zaklada Sunčani dom");
            app.Tap("Filtriraj");
            Assert.Empty(Rows(app.Text));
            Assert.Contains("Label \"Nema rezultata\"", app.Text);
        }

        [Fact]
        public void A_tapped_transaction_opens_its_details_with_the_sections_its_data_holds()
        {
            using var app = Transactions(AppHarness.SignedIn());
            // This is the newest transaction that lists products, so its details should include
            // every section.
            var purchase = Transactions().First(t => t.products != null);
            // Tap takes the first element showing that date, counting from the newest row.
            app.Tap($"Label \"{purchase.transactionBasicData.transactionDate:dd.MM.yyyy.}\"");
            // Only the popup's part of the screen text is searched, so the page behind it is
            // ignored.
            var details = app.Text.Substring(app.Text.IndexOf("popup:"));
            Assert.Contains("page TransactionDetailsPopupPage", details);
            var shown = new[]
            {
                "ČLAN", "Ivan Horvat (1001******0017)", "PRODAJNO MJESTO", "Tržnica Jadran, Ilica 12, Zagreb",
                "NAČIN PLAĆANJA", "Kartica", "59,90 EUR", "Bonus", "5,00 EUR", "Ukupno plaćeno", "64,90 EUR",
                "PROIZVODI", "Jabuke", "2,00 kom (3,98 EUR)", "Kava 500 g", "1,00 kom (6,49 EUR)",
                "DODIJELJENI NAGRADNI IZNOS", "Bonus", "1,30 EUR", "Ukupno dodijeljeno", "1,30 EUR",
                "UŠTEDE", "Popust", "3,25 EUR", "Kupon", "2,00 EUR", "Ukupno ušteda", "5,25 EUR"
            };
            // All popup labels in screen order, minus those of a single character, must match this
            // list exactly, so a missing, extra or reordered section fails the test.
            Assert.Equal(shown, Regex.Matches(details, "Label \"([^\"]+)\"").Select(m => m.Groups[1].Value).Where(text => text.Length > 1));

            app.Do("back");
            // This is the newest transaction with type id 3 for member 1, and a null
            // transactionType is skipped rather than throwing.
            var redeem = Transactions(t => t.transactionBasicData.transactionType?.transactionTypeId == 3 && t.memberId == 1).First();
            app.Tap($"Label \"{redeem.transactionBasicData.transactionDate:dd.MM.yyyy.}\"");
            Assert.Matches("Label \"ISKORIŠTENI NAGRADNI IZNOS\"\n.*Label \"10,00 EUR\"", app.Text);
            Assert.DoesNotContain("PROIZVODI", app.Text);
        }
    }
}
