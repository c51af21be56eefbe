// Tests of the views built from piece files: each realises every template with its items.
using System;
using System.Collections.Generic;
using System.Linq;
using MiriRo.ServiceClients.Models;
using FormsPlatform;
using Xamarin.Forms;
using Xunit;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Views;

namespace ZenbeNex.TelreRio.Tests
{
    public class PieceViewsTests
    {
        [Fact]
        public void EachPieceViewShowsItsItemsThroughEveryTemplate()
        {
            using var app = AppHarness.SignedIn();
            // The views are built and bound on the UI thread, and WaitIdle then lets the work
            // queued there finish.
            TextPlatform.UiThread.Invoke(ShowEachView);
            app.Screen.WaitIdle();
        }

        static void ShowEachView()
        {
            // One offer of each type 1, 2 and 3, so templates that choose by type meet each of
            // them.
            var offers = new[] { 1, 2, 3 }.Select(type => Offer(type, "Ponuda " + type)).ToList();

            var balance = new AccountBalanceHomeViewModel(null, null);
            balance.Items.Add(new AccountBalanceItemViewModel { Title = "Bon partnera", Amount = 12.5m });
            Assert.Contains("Bon partnera", Texts(new AccountBalanceHomeView { BindingContext = balance }));

            var donation = new DonationViewModel(new DonationItemViewModel { Title = "Dječji dom" });
            Assert.Contains("Dječji dom", Texts(new DonationView { BindingContext = donation }));

            // FamilyView supplies its own view model, and items are added to it directly.
            var family = new FamilyView();
            var familyItems = ((FamilyViewModel)family.BindingContext).Items;
            // The sender's last name is cut to its initial, as the expected "Marko K." shows.
            familyItems.Add(new MemberRequestViewModel { Direction = MemberRequestDirections.Incomming, Sender = new MemberViewModel { FirstName = "Marko", LastName = "Kovačević" }, Message = "Poziv" });
            familyItems.Add(new MemberRequestViewModel { Direction = MemberRequestDirections.Outgoing, Reciever = new MemberViewModel(), Message = "Zahtjev" });
            // A plain object tests how the list handles an item that is none of the family types.
            familyItems.Add(new object());
            familyItems.Add(new MemberViewModel { Type = MemberTypes.Main, FirstName = "Ivan" });
            familyItems.Add(new MemberViewModel { Type = MemberTypes.Additional, FirstName = "Ana" });
            // The main and additional members show their role labels, Glavni član and Pridruženi
            // član.
            AssertShows(Texts(family), "Marko K.", "Poziv", "Zahtjev", "Glavni član", "Ivan", "Pridruženi član", "Ana");

            var inStore = new InStoreView();
            // The in-store items are the member card and an offer, each realised through the
            // view's own template.
            AssertShows(Realise(inStore, ((ItemsView)inStore.Content).ItemTemplate, new object[] { new MemberCardViewModel(), offers[0] }), "Na blagajni skenirajte", "Ponuda 1");

            var carousel = new OffersCarouselView();
            // The price 9,99 set in Offer shows on the carousel cards.
            AssertShows(Realise(carousel, ((ItemsView)carousel.Content).ItemTemplate, offers), "Ponuda 1", "Ponuda 2", "Ponuda 3", "9,99");

            // The filters view shows offer type 1 under the title Kuponi, with its three chip
            // groups.
            var offerType = new OfferTypeFiltersViewModel { Id = 1 };
            offerType.Partners.Add(new FilterItemViewModel { Title = "Partner A" });
            offerType.Categories.Add(new FilterItemViewModel { Title = "Hrana" });
            offerType.Other.Add(new FilterItemViewModel { Title = "Nepročitano" });
            var filters = new OffersFiltersView { BindingContext = new OffersFiltersViewModel { OfferTypes = new List<OfferTypeFiltersViewModel> { offerType } } };
            AssertShows(Texts(filters), "Kuponi", "Partner A", "Hrana", "Nepročitano");

            var list = new OffersListView();
            AssertShows(Realise(list, list.FindByName<ItemsView>("offersCollectionView").ItemTemplate, offers), "Ponuda 1", "Ponuda 2", "Ponuda 3");

            var questionnaire = new QuestionnaireViewModel();
            var controls = new[] { "SECTION", "TEXT", "IMAGE", "TEXTBOX", "PASSWORD", "PASSWORD_CONFIRM", "CHECKBOX", "DATEPICKER", "DROPDOWN", "RATINGBAR", "OTHER" };
            // Every control type appears in each of the three section styles: none, gdpr and
            // chromeless.
            var sections = new[] { null, "gdpr", "chromeless" }.Select(style => new QuestionnaireItemsSectionViewModel(questionnaire)
            {
                Name = "Odjeljak",
                Style = style,
                Items = controls.Select(control => new QuestionnaireItemViewModel(questionnaire) { Name = "Pitanje " + control, ControlType = control, Placeholder = "Unos " + control, Choices = new List<QuestionnaireItemChoiceModel>() }).ToList()
            }).ToList();
            // A household section with sequence key clan and no items.
            sections.Add(new QuestionnaireItemsSectionViewModel(questionnaire) { Name = "Član kućanstva", SequenceKey = "clan", Items = new List<QuestionnaireItemViewModel>() });
            // Groups holds the same sections list object, so the footer added next still shows in
            // the group.
            questionnaire.Groups = new List<QuestionnaireGroupViewModel> { new QuestionnaireGroupViewModel { ItemSections = sections } };
            // The footer is tied to that section by the same key and shows the Dodaj text.
            sections.Add(new QuestionnaireItemsSectionFooterViewModel("clan", questionnaire));
            var questionnaireView = new QuestionnaireView { BindingContext = questionnaire };
            // The carousel template is realised once per group, here the single group.
            var questionnaireTexts = Realise(questionnaireView, questionnaireView.FindByName<ItemsView>("carouselView").ItemTemplate, questionnaire.Groups);
            // Every item shows once in each of the plain, GDPR (its glyph) and chromeless sections.
            Assert.Equal(3, questionnaireTexts.Split("Pitanje TEXT|").Length - 1);
            // "Unos PASSWORD|" ends at the separator, so it matches only the password placeholder
            // and not the confirmation one.
            AssertShows(questionnaireTexts, "Odjeljak", "\uE979", "Član kućanstva", "Dodaj", "Unos TEXTBOX", "Unos PASSWORD|", "Unos PASSWORD_CONFIRM", "Pitanje CHECKBOX", "Unos DATEPICKER", "Pitanje DROPDOWN", "Pitanje RATINGBAR");

            var savings = new SavingsView();
            var savingsModel = (SavingsViewModel)savings.BindingContext;
            savingsModel.AggregatedSavings.Add(new SavingViewModel { Title = "Popusti", Value = 10m });
            savingsModel.PartnerSavings.Add(new SavingViewModel { Title = "Partner B", Value = 5m });
            // The year template is realised by hand with one year, which shows with a trailing dot
            // as "2023.".
            var yearTemplate = BindableLayout.GetItemTemplate(savings.FindByName<StackLayout>("analyticYearsLayout"));
            AssertShows(Texts(savings) + Realise(savings, yearTemplate, new[] { new AnalyticYearViewModel { Year = 2023 } }), "Popusti", "Partner B", "2023.");

            var transactions = new TransactionsListView();
            var transaction = new TransactionViewModel { PartnerName = "Partner C" };
            // A ListView template yields a ViewCell, which Realise unwraps.
            Assert.Contains("Partner C", Realise(transactions, transactions.FindByName<ListView>("transactionsList").ItemTemplate, new[] { transaction }));
        }

        static OfferViewModel Offer(int offerTypeId, string title)
        {
            // Brief and Detail both get the title, so both list templates and detail templates
            // show it.
            var offer = new OfferViewModel(offerTypeId, null);
            offer.Brief.Title = title;
            offer.Detail.Title = title;
            offer.Detail.Pricing.NewValue = "9,99";
            return offer;
        }

        /// <summary>
        /// Every expected text must appear somewhere in the joined texts.
        /// </summary>
        static void AssertShows(string texts, params string[] expected) => Assert.All(expected, text => Assert.Contains(text, texts));

        /// <summary>
        /// What a renderer does for each item of a list or carousel: picks the template, creates its
        /// content, binds it to the item and puts it in the view.
        /// </summary>
        static string Realise(Element view, DataTemplate template, IEnumerable<object> items) => string.Concat(items.Select(item =>
        {
            // A selector picks the template for each item; a plain template is used as it is.
            var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : template).CreateContent();
            // ListView templates build ViewCells, and other item views build a View directly.
            var itemView = content as View ?? ((ViewCell)content).View;
            itemView.BindingContext = item;
            // Setting Parent puts the item view under the given view, so resources looked up
            // through its parents resolve.
            itemView.Parent = view;
            return Texts(itemView);
        }));

        /// <summary>The texts an element and the elements within it show, each followed by '|'.</summary>
        static string Texts(Element element)
        {
            // Labels with formatted text show their spans joined. Buttons and the app's buttons
            // show their Text, inputs show their placeholder, and anything else adds only its
            // separator.
            var text = element switch
            {
                Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text,
                Button button => button.Text,
                AppMaterialContentButton button => button.Text,
                AppInputGridBase input => input.Placeholder,
                _ => null
            };
            // Logical children are walked depth first; a layout holding a label "A" gives "|A|".
            return text + "|" + string.Concat(((IElementController)element).LogicalChildren.Select(Texts));
        }
    }
}
