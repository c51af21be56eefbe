// Tests of the views built from piece files (issue 7): each realises every template with its items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using FormsPlatform;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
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
        /// <summary>The head's service settings: the backend named by MIRIRO_API_URI.</summary>
        sealed class HeadConfig : IServiceClientConfig
        {
            public string ApiBaseUri => Environment.GetEnvironmentVariable("MIRIRO_API_URI") ?? "http://127.0.0.1:5080/";
            public string ApiUsername => null;
            public string ApiPassword => null;
            public string ApiToken => null;
            public int? ApiLoyaltyId => null;
            public CultureInfo ApiCulture => new CultureInfo("hr-HR");
            public string ApiVersion => "5.0";
            public bool CaptureApiMessages => false;
            public HttpMessageHandler CreateHttpMessageHandler() => new HttpClientHandler();
            public string UserAgent => "tests";
            public string UserHostAddress => null;
            public string UUID => null;
        }

        /// <summary>The head's crash log; the view models' loads fail here, with no backend.</summary>
        sealed class CrashLog : IFirebaseLogger
        {
            public void LogException(Exception ex) { }
            public void LogEvent(string message) { }
        }

        [Fact]
        public void EachPieceViewShowsItsItemsThroughEveryTemplate()
        {
            var dataFolder = Environment.GetEnvironmentVariable("MIRIRO_DATA_DIR");
            var testFolder = Path.Combine(Path.GetTempPath(), "miriro-pieces-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("MIRIRO_DATA_DIR", testFolder);
            try
            {
                TextPlatform.Init(typeof(App).Assembly, typeof(Xamarin.Forms.Xaml.Extensions).Assembly);
                if (DependencyService.Get<IServiceClientConfig>() == null)
                    DependencyService.Register<IServiceClientConfig, HeadConfig>();
                if (DependencyService.Get<IFirebaseLogger>() == null)
                    DependencyService.Register<IFirebaseLogger, CrashLog>();
                TextPlatform.UiThread.Invoke(ShowEachView);
                // The view models' own loads end (in toasts) before the member signs out again.
                TextPlatform.UiThread.WaitIdle(TimeSpan.FromSeconds(20));
                TextPlatform.UiThread.Invoke(() => AuthenticationContext.ClearAuthenticatedMember(false));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIRIRO_DATA_DIR", dataFolder);
                if (Directory.Exists(testFolder))
                    Directory.Delete(testFolder, true);
            }
        }

        static void ShowEachView()
        {
            // The application's resources and cache as App sets them (the app itself needs the head's services to start).
            var application = new Application();
            application.Resources.MergedDictionaries.Add(new Styles.BaseTheme());
            var lightTheme = typeof(App).Assembly.GetManifestResourceNames().Single(name => name.EndsWith("LightTheme.xaml"));
            using (var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream(lightTheme)))
                application.Resources.MergedDictionaries.Add(Xamarin.Forms.Xaml.Extensions.LoadFromXaml(new ResourceDictionary(), reader.ReadToEnd()));
            Application.Current = application;
            MonkeyCache.FileStore.Barrel.ApplicationId = "miriro";
            AuthenticationContext.SetAuthenticatedMember(new MemberBasicDataModel { memberId = 1, accountId = 1, name = "Ivan" });
            var offers = new[] { 1, 2, 3 }.Select(type => Offer(type, "Ponuda " + type)).ToList();

            var balance = new AccountBalanceHomeViewModel(null, null);
            balance.Items.Add(new AccountBalanceItemViewModel { Title = "Bon partnera", Amount = 12.5m });
            Assert.Contains("Bon partnera", Texts(new AccountBalanceHomeView { BindingContext = balance }));

            var donation = new DonationViewModel(new DonationItemViewModel { Title = "Dječji dom" });
            Assert.Contains("Dječji dom", Texts(new DonationView { BindingContext = donation }));

            var family = new FamilyView();
            var familyItems = ((FamilyViewModel)family.BindingContext).Items;
            familyItems.Add(new MemberRequestViewModel { Direction = MemberRequestDirections.Incomming, Sender = new MemberViewModel { FirstName = "Marko", LastName = "Kovačević" }, Message = "Poziv" });
            familyItems.Add(new MemberRequestViewModel { Direction = MemberRequestDirections.Outgoing, Reciever = new MemberViewModel(), Message = "Zahtjev" });
            familyItems.Add(new object());
            familyItems.Add(new MemberViewModel { Type = MemberTypes.Main, FirstName = "Ivan" });
            familyItems.Add(new MemberViewModel { Type = MemberTypes.Additional, FirstName = "Ana" });
            AssertShows(Texts(family), "Marko K.", "Poziv", "Zahtjev", "Glavni član", "Ivan", "Pridruženi član", "Ana");

            var inStore = new InStoreView();
            AssertShows(Realise(inStore, ((ItemsView)inStore.Content).ItemTemplate, new object[] { new MemberCardViewModel(), offers[0] }), "Na blagajni skenirajte", "Ponuda 1");

            var carousel = new OffersCarouselView();
            AssertShows(Realise(carousel, ((ItemsView)carousel.Content).ItemTemplate, offers), "Ponuda 1", "Ponuda 2", "Ponuda 3", "9,99");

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
            var sections = new[] { null, "gdpr", "chromeless" }.Select(style => new QuestionnaireItemsSectionViewModel(questionnaire)
            {
                Name = "Odjeljak",
                Style = style,
                Items = controls.Select(control => new QuestionnaireItemViewModel(questionnaire) { Name = "Pitanje " + control, ControlType = control, Placeholder = "Unos " + control, Choices = new List<QuestionnaireItemChoiceModel>() }).ToList()
            }).ToList();
            sections.Add(new QuestionnaireItemsSectionViewModel(questionnaire) { Name = "Član kućanstva", SequenceKey = "clan", Items = new List<QuestionnaireItemViewModel>() });
            questionnaire.Groups = new List<QuestionnaireGroupViewModel> { new QuestionnaireGroupViewModel { ItemSections = sections } };
            sections.Add(new QuestionnaireItemsSectionFooterViewModel("clan", questionnaire));
            var questionnaireView = new QuestionnaireView { BindingContext = questionnaire };
            var questionnaireTexts = Realise(questionnaireView, questionnaireView.FindByName<ItemsView>("carouselView").ItemTemplate, questionnaire.Groups);
            // Every item shows once in each of the plain, GDPR (its glyph) and chromeless sections.
            Assert.Equal(3, questionnaireTexts.Split("Pitanje TEXT|").Length - 1);
            AssertShows(questionnaireTexts, "Odjeljak", "\uE979", "Član kućanstva", "Dodaj", "Unos TEXTBOX", "Unos PASSWORD|", "Unos PASSWORD_CONFIRM", "Pitanje CHECKBOX", "Unos DATEPICKER", "Pitanje DROPDOWN", "Pitanje RATINGBAR");

            var savings = new SavingsView();
            var savingsModel = (SavingsViewModel)savings.BindingContext;
            savingsModel.AggregatedSavings.Add(new SavingViewModel { Title = "Popusti", Value = 10m });
            savingsModel.PartnerSavings.Add(new SavingViewModel { Title = "Partner B", Value = 5m });
            var yearTemplate = BindableLayout.GetItemTemplate(savings.FindByName<StackLayout>("analyticYearsLayout"));
            AssertShows(Texts(savings) + Realise(savings, yearTemplate, new[] { new AnalyticYearViewModel { Year = 2023 } }), "Popusti", "Partner B", "2023.");

            var transactions = new TransactionsListView();
            var transaction = new TransactionViewModel { PartnerName = "Partner C" };
            Assert.Contains("Partner C", Realise(transactions, transactions.FindByName<ListView>("transactionsList").ItemTemplate, new[] { transaction }));
        }

        static OfferViewModel Offer(int offerTypeId, string title)
        {
            var offer = new OfferViewModel(offerTypeId, null);
            offer.Brief.Title = title;
            offer.Detail.Title = title;
            offer.Detail.Pricing.NewValue = "9,99";
            return offer;
        }

        static void AssertShows(string texts, params string[] expected) => Assert.All(expected, text => Assert.Contains(text, texts));

        /// <summary>
        /// What a renderer does for each item of a list or carousel: picks the template, creates its
        /// content, binds it to the item and puts it in the view.
        /// </summary>
        static string Realise(Element view, DataTemplate template, IEnumerable<object> items) => string.Concat(items.Select(item =>
        {
            var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : template).CreateContent();
            var itemView = content as View ?? ((ViewCell)content).View;
            itemView.BindingContext = item;
            itemView.Parent = view;
            return Texts(itemView);
        }));

        /// <summary>The texts an element and the elements within it show, each followed by '|'.</summary>
        static string Texts(Element element)
        {
            var text = element switch
            {
                Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text,
                Button button => button.Text,
                AppMaterialContentButton button => button.Text,
                AppInputGridBase input => input.Placeholder,
                _ => null
            };
            return text + "|" + string.Concat(((IElementController)element).LogicalChildren.Select(Texts));
        }
    }
}
