// Tests of the backend stand-in (stubs/LoyaltyServer), called through the real clients of MiriRo.ServiceClients.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LoyaltyServer;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    /// <summary>
    /// The backend stand-in, started on a free loopback port with a fresh seed for each test and called
    /// through the real clients.
    /// </summary>
    public class LoyaltyServerTests : IAsyncLifetime
    {
        const string IVAN = "10010000000017", MARKO = "10010000000031";

        Server _server;
        readonly TestServiceClientConfig _config = new TestServiceClientConfig();

        public async Task InitializeAsync()
        {
            _server = await Server.StartAsync("--urls", "http://127.0.0.1:0");
            _config.ApiBaseUri = _server.Url + "/";
        }

        public async Task DisposeAsync() => await _server.DisposeAsync();

        async Task<MemberBasicDataModel> SignIn(string card = IVAN, string password = "Lozinka123")
        {
            var member = await new MemberServicesClient(_config).LoginAsync(card, password, true);
            _config.ApiToken = member.token.token;
            return member;
        }

        DateTime Seed(int day, int month, int year) => new DateTime(year, month, day) + (DateTime.Today - _server.State.referenceDate);

        [Fact]
        public async Task Sign_in_needs_the_right_password_and_a_token_and_a_changed_password_holds()
        {
            var members = new MemberServicesClient(_config);
            await Assert.ThrowsAsync<ServiceClientUnauthorizedException>(() => members.LoginAsync(IVAN, "Kriva123", true));
            await Assert.ThrowsAsync<ServiceClientUnauthorizedException>(() => members.GetMemberBasicDataAsync(1));

            var ivan = await SignIn();
            Assert.Equal(("Ivan", "Horvat", 1L, true), (ivan.name, ivan.lastName, ivan.accountId.Value, ivan.haveMandatoryData.Value));
            await members.ChangePasswordAsync(1, "NovaLozinka9", "Lozinka123");
            await Assert.ThrowsAsync<ServiceClientUnauthorizedException>(() => SignIn());
            await SignIn(IVAN, "NovaLozinka9");

            // The forgotten-password form signs in when the member's data match.
            var reset = await members.ChangePasswordAsync(new PasswordChangeInputModel { cardCode = MARKO, name = "marko", lastName = "Kovačević", birthDate = new DateTime(1979, 11, 23), password = "Marko2025B" });
            Assert.Equal(3, reset.memberId);
            await Assert.ThrowsAsync<ServiceClientErrorMessageException>(() => members.ChangePasswordAsync(new PasswordChangeInputModel { cardCode = MARKO, name = "Ivo", lastName = "Kovačević", birthDate = new DateTime(1979, 11, 23), password = "Marko2025B" }));
        }

        [Fact]
        public async Task Registration_checks_the_form_and_signs_the_new_member_in_with_a_new_card()
        {
            var members = new MemberServicesClient(_config);
            RegistrationRequestModel Form(params (int id, string answer)[] answers) => new RegistrationRequestModel
            {
                applicationForm = new ApplicationFormInputModel { questionnaireId = 108, generateCard = true, answers = answers.Select(a => new ApplicationFormAnswerInputModel { applicationFormQuestionId = a.id, answer = a.answer }) },
                ignoreDuplicates = true
            };

            var invalid = await Assert.ThrowsAsync<ServiceClientBadRequestException<RegistrationValidationErrorModel>>(() =>
                members.RegistrationAsync(Form((2, "Perić"), (3, "01.01.1990"), (4, "ivan.horvat@example.hr"), (30, "lozinka"), (13, "1"), (203, "0"))));
            Assert.Equal(new[] { 1, 4, 30, 203 }, invalid.ErrorMessage.applicationFormAnswers.Select(a => a.questionId.Value).OrderBy(x => x));
            Assert.Equal("E-mail adresa je već registrirana", invalid.ErrorMessage.applicationFormAnswers.Single(a => a.questionId == 4).status.name);

            var ivo = await members.RegistrationAsync(Form((1, "Ivo"), (2, "Perić"), (3, "01.01.1990"), (4, "ivo.peric@example.hr"), (30, "Lozinka123"), (13, "1"), (203, "1")));
            var card = ivo.cards.Single().cardCode;
            Assert.True(card.Length >= 14);
            Assert.False(ivo.haveMandatoryData);
            _config.ApiToken = ivo.token.token;
            await members.ChangeMemberAsync(ivo.memberId.Value, new ChangeDataRequestModel { questionnaireId = 108, answers = new[] { new ApplicationFormAnswerInputModel { applicationFormQuestionId = 8, answer = "Osijek" } } });
            Assert.True((await SignIn(card, "Lozinka123")).haveMandatoryData);
            Assert.Contains(await members.MemberAnswersAsync(ivo.memberId.Value), a => a.questionId == 8 && a.answer == "Osijek");
            await Assert.ThrowsAsync<ServiceClientBadRequestException<ChangeValidationErrorModel>>(() => members.ChangeMemberAsync(ivo.memberId.Value,
                new ChangeDataRequestModel { questionnaireId = 108, answers = new[] { new ApplicationFormAnswerInputModel { applicationFormQuestionId = 7, answer = "123" } } }));
        }

        [Fact]
        public async Task Restrictions_and_suspension_are_stored()
        {
            var members = new MemberServicesClient(_config);
            await SignIn();
            await members.SetChannelRestrictionsAsync(1, new[] { new ChannelRestrictionModel { channelId = 1, topicIds = new[] { 2, 3 } } });
            Assert.Equal(new[] { 2, 3 }, (await members.ChannelRestrictionsAsync(1)).Single(r => r.channelId == 1).topicIds);

            await members.SuspendMemberAsync(1, "");
            await Assert.ThrowsAsync<ServiceClientUnauthorizedException>(() => members.GetMemberBasicDataAsync(1));
            await Assert.ThrowsAsync<ServiceClientUnauthorizedException>(() => SignIn());
        }

        [Fact]
        public async Task Family_requests_move_members_between_accounts()
        {
            var members = new MemberServicesClient(_config);
            var accounts = new AccountServicesClient(_config);
            var requests = new RequestServicesClient(_config);
            await SignIn();
            var incoming = (await members.MemberRequestsAsync(1)).Single();
            Assert.Equal((2, 1, "Marko", MARKO), (incoming.requestDirection.requestDirectionId.Value, incoming.requestType.requestTypeId.Value, incoming.memberFrom.name, incoming.memberFrom.cards.Single().cardCode));

            await requests.ConfirmRequestAsync(incoming.requestId.Value);
            var family = (await accounts.GetAccountAsync(1, true)).ToList();
            Assert.Equal(new[] { ("Ivan", 1), ("Ana", 2), ("Marko", 2) }, family.Select(m => (m.name, m.memberType.memberTypeId.Value)));
            Assert.Empty(await members.MemberRequestsAsync(1));

            // Marko asks to become the main member; Ivan confirms; Marko then removes Ivan.
            await SignIn(MARKO, "Marko2024A");
            await members.SetPrimaryMemberAsync(3);
            await SignIn();
            await requests.ConfirmRequestAsync((await members.MemberRequestsAsync(1)).Single().requestId.Value);
            await SignIn(MARKO, "Marko2024A");
            await accounts.RemoveMemberAsync(1);
            Assert.Equal(new[] { "Marko", "Ana" }, (await accounts.GetAccountAsync(1)).Select(m => m.name));
            await accounts.AddMemberAsync(new AddMemberRequestModel { memberId = 3, targetCardCode = IVAN });
            var sent = (await members.MemberRequestsAsync(3)).Single(r => r.requestDirection.requestDirectionId == 1);
            await requests.CancelRequestAsync(sent.requestId.Value);
            Assert.DoesNotContain(await members.MemberRequestsAsync(3), r => r.requestDirection.requestDirectionId == 1);
            await Assert.ThrowsAsync<ServiceClientForbiddenException>(() => accounts.GetAccountBalanceAsync(2));
        }

        [Fact]
        public async Task Transactions_are_filtered_and_paged_and_a_donation_lowers_the_balance()
        {
            var transactions = new TransactionServicesClient(_config);
            var accounts = new AccountServicesClient(_config);
            await SignIn();

            var fuel = await transactions.GetTransactionsAsync(1, partnerId: 3, transactionDateFrom: Seed(1, 1, 2026), transactionDateTo: Seed(30, 6, 2026));
            Assert.Equal(new[] { Seed(30, 4, 2026).Date, Seed(3, 2, 2026).Date }, fuel.Select(t => t.transactionBasicData.transactionDate.Value.Date));
            var all = (await transactions.GetTransactionsAsync(1)).ToList();
            var second = await transactions.GetTransactionsAsync(1, showItemsOnPage: 20, showPageNumber: 2);
            Assert.Equal(all.Skip(20).Select(t => t.transactionBasicData.transactionId), second.Select(t => t.transactionBasicData.transactionId));
            Assert.Equal(4, (await transactions.GetTransactionsAsync(1, transactionTypeIds: new[] { 3, 45 })).Count());

            Assert.Equal(48.75m, (await accounts.GetAccountBalanceAsync(1)).accountBalanceItems.Single(i => i.paymentAccount.paymentAccountType.paymentAccountTypeId == 1).amount);
            var result = await transactions.CreateDonationAsync(101, IVAN, 8.25m);
            Assert.Equal("OK", result.resultCode);
            Assert.Equal(40.50m, (await accounts.GetAccountBalanceAsync(1)).accountBalanceItems.Single(i => i.paymentAccount.paymentAccountType.paymentAccountTypeId == 1).amount);
            var donation = (await transactions.GetTransactionsAsync(1, partnerId: 101, transactionDateFrom: DateTime.Today)).Single();
            Assert.Equal((8.25m, 45), (donation.transactionBasicData.amount.Value, donation.transactionBasicData.transactionType.transactionTypeId.Value));
            Assert.Equal(13.25m, (await new CodeServicesClient(_config).GetPartnerActions()).Single(p => p.partner.partnerId == 101).amount);
            var refused = await Assert.ThrowsAsync<ServiceClientTransactionResponseException>(() => transactions.CreateDonationAsync(101, IVAN, 100m));
            Assert.Equal("Nemate dovoljno sredstava na računu.", refused.ErrorMessage.status.description);
        }

        [Fact]
        public async Task Savings_are_summed_per_year_by_type_and_partner_from_the_transactions()
        {
            await SignIn();
            var (data, types) = await new AccountServicesClient(_config).GetAccountAnalyticsGraphAsync(1);
            var transactions = await new TransactionServicesClient(_config).GetTransactionsAsync(1);
            Assert.Equal(transactions.SelectMany(t => t.savings ?? Array.Empty<TransactionSavingModel>()).Sum(x => x.amount), data.Sum(d => d.data.Sum(x => x.valueNumber)));
            Assert.All(data, d => Assert.Equal(d.data.Sum(x => x.valueNumber), d.thresholdGroups.Single().partners.Sum(p => p.data.Sum(x => x.valueNumber))));
            Assert.Equal(new[] { "Popust", "Kupon", "Akcija" }, types.Select(t => t.name));
        }

        [Fact]
        public async Task Offers_come_in_three_groups_with_favourites_and_read_marks()
        {
            var campaign = new CampaignServicesClient(_config);
            var anonymous = await campaign.GetDigitalSubjectOffersBasicAsync(fetchAsAnonymous: true);
            Assert.DoesNotContain(anonymous.SelectMany(g => g.offers), o => o.isTest == true);

            await SignIn();
            var groups = (await campaign.GetDigitalSubjectOffersBasicAsync()).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, groups.Select(g => g.offerTypeGroupCategory.offerTypeGroupCategoryId.Value));
            Assert.Equal(12, groups[0].offers.Count());
            Assert.True(groups[0].offers.Single(o => o.audienceOfferId == 1001 && o.subjectOfferInstance == 1).isFavorite);

            await campaign.SetDigitalSubjectOfferFavoriteAsync(1004, 3, true);
            var detail = await campaign.GetDigitalSubjectOfferAsync(1004, 3);
            Assert.Equal(("Kava gratis", "2900000010062"), (detail.offerMessage.title, detail.offerCode));
            var favourites = await campaign.GetDigitalSubjectOffersBasicAsync(isFavorite: true);
            Assert.Equal(new long?[] { 1001, 1004 }, favourites.Single().offers.Select(o => o.audienceOfferId));
            Assert.False(favourites.Single().offers.Last().isNew);
            var briefs = await campaign.GetDigitalSubjectOffersAsync(new (long, long?)[] { (2001, 1) });
            Assert.Equal("Akcija tjedna: kava", briefs.Single().offerMessageBrief.title);
            Assert.Null(briefs.Single().offerMessage);
        }

        [Fact]
        public async Task Clubs_are_joined_with_a_valid_form_and_left()
        {
            var clubs = new ClubServicesClient(_config);
            var members = new MemberServicesClient(_config);
            await SignIn();
            var list = await members.MemberClubsAsync(1);
            Assert.Equal(new[] { 2 }, list.membershipClubs.Select(c => c.clubBasicData.clubId.Value));
            var children = list.otherClubs.Single(c => c.clubBasicData.clubId == 1);
            var form = (await new QuestionnaireServicesClient(_config).GetQuestionnairesAsync(children.clubBasicData.questionnaire.questionnaireId)).Single();
            Assert.Contains(form.groups.SelectMany(g => g.items), i => i.controlType == "SECTION-BEGIN" && i.placeholder.Contains("SEQ:child"));

            ActivateClubRequestModel Join(params (int, string)[] answers) => new ActivateClubRequestModel { applicationForm = new ApplicationFormInputModel { questionnaireId = 201, answers = answers.Select(a => new ApplicationFormAnswerInputModel { applicationFormQuestionId = a.Item1, answer = a.Item2 }) } };
            var invalid = await Assert.ThrowsAsync<ServiceClientBadRequestException<ChangeValidationErrorModel>>(() => clubs.ActivateMembershipAsync(Join((301, "Lana"), (193, "1"), (205, "1"))));
            Assert.Equal(302, invalid.ErrorMessage.applicationFormAnswers.Single().questionId);
            await clubs.ActivateMembershipAsync(Join((301, "Lana"), (302, DateTime.Today.AddYears(-5).ToString("dd.MM.yyyy")), (193, "1"), (205, "1")));
            var joined = (await members.MemberClubsAsync(1)).membershipClubs.Single(c => c.clubBasicData.clubId == 1);
            Assert.Equal((82, true, true), (joined.status.statusId.Value, joined.haveMandatoryData.Value, joined.termAgreement.Value));
            Assert.Contains(await clubs.GetAnswersAsync(1, 1), a => a.questionId == 301 && a.answer == "Lana");

            await clubs.DeactivateMembershipAsync(1, 1);
            Assert.Contains((await members.MemberClubsAsync(1)).otherClubs, c => c.clubBasicData.clubId == 1);

            // Prize games are clubs of category 14; their read-only answer stays once joined.
            Assert.Equal(new[] { 21, 22 }, (await members.MemberClubsAsync(1, 14)).otherClubs.Select(c => c.clubBasicData.clubId.Value));
            ActivateClubRequestModel Game(string answer) => new ActivateClubRequestModel { applicationForm = new ApplicationFormInputModel { questionnaireId = 221, answers = new[] { (320, answer), (193, "1"), (205, "1") }.Select(a => new ApplicationFormAnswerInputModel { applicationFormQuestionId = a.Item1, answer = a.Item2 }) } };
            await clubs.ActivateMembershipAsync(Game("42"));
            await clubs.ChangeMembershipAsync(new ChangeClubRequestModel { applicationForm = Game("43").applicationForm });
            Assert.Contains(await clubs.GetAnswersAsync(21, 1), a => a.questionId == 320 && a.answer == "42");
        }

        [Fact]
        public async Task Codes_config_and_the_apps_reports_reach_the_server()
        {
            await SignIn();
            var codes = new CodeServicesClient(_config);
            Assert.Contains((await codes.GetCodesAsync(66)).Single().codeListItems, c => c.codeListItemId == 3 && c.name == "Benzinska Bura");
            Assert.Equal(4, (await codes.GetCodesAsync(111)).Single().codeListItems.Count());
            Assert.Equal("true", (await new ConfigServicesClient(_config).GetConfigurationParameters()).Single(p => p.key == "eligibleForTest").value);

            var mobile = new MobileServicesClient(_config);
            await mobile.SetVersionUpgradeAsync();
            await mobile.SetMessagingTokenAsync("push-1");
            await mobile.SetMessagingTokenStatusAsync(false);
            await new LoyaltyAnalyticsServicesClient(_config).LogEvent("open_page", "savings", "year=2026");
            await new CampaignServicesClient(_config).ConfirmSubjectOfferAsync(77, 3, "4");
            var ivan = _server.State.Find(1);
            Assert.Equal(("push-1", false), (ivan.messagingToken, ivan.notificationsAllowed.Value));
            Assert.Equal(new[] { "version", "log", "confirm" }, _server.State.events.Select(e => e.kind));
            Assert.Equal(new Event(1, "confirm", "77", "3", "4"), _server.State.events.Last());

            var codebook = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.CodebookModel>(await new HttpClient().GetStringAsync(_server.Url + "/public/codebook.json"));
            Assert.Contains(codebook.MobileApp.MenuGroups, g => g.Id == "_main");
        }
    }
}
