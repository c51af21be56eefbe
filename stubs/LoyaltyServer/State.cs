// Backend stand-in (stubs/LoyaltyServer): the in-memory state, seeded from seed.json, and the rules that work on it.
using System.Globalization;
using System.Text.RegularExpressions;
using MiriRo.ServiceClients.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoyaltyServer
{
    /// <summary>
    /// A member; name (1), last name (2), birth date (3) and e-mail (4) are answers of the registration form.
    /// </summary>
    public class Member
    {
        public long memberId, accountId;
        public int memberTypeId = 1;
        public string password, publicKey, messagingToken, suspendReason;
        public bool suspended, requirePasswordChange, eligibleForTest;
        public bool? notificationsAllowed;
        public List<CardModel> cards = new();
        public Dictionary<int, string> answers = new();
        public List<ChannelRestrictionModel> restrictions = new();
        public Dictionary<int, ClubMembership> clubs = new();
        public HashSet<string> favorites = new(), read = new();

        public string Answer(int questionId) => answers.GetValueOrDefault(questionId);
    }

    /// <summary>
    /// A member's place in a club: 82 active, 83 inactive, with the answers of the club's form.
    /// </summary>
    public class ClubMembership
    {
        public int statusId;
        public Dictionary<int, string> answers = new();
    }

    /// <summary>
    /// Clubs of category 1 are the regular clubs; prize games are category 14.
    /// </summary>
    public class Club : ClubBasicDataModel
    {
        public int categoryId = 1;
        public bool eligible = true;
    }

    public class Offer : DigitalSubjectOfferModel
    {
        public int typeId;
        public bool isLandingPage;
    }

    /// <summary>
    /// A transaction of an account, with the fields its query filters on.
    /// </summary>
    public class Tx : TransactionModel
    {
        public long memberId, accountId;
        public long? parentId;
        public string transactionCode, billCode;
        public int? paymentAccountId, stickerId, thresholdGroupId;
        public int[] itemTypeIds;
    }

    /// <summary>
    /// A family request: type 1 to join the receiver's account, type 2 to become its main member.
    /// </summary>
    public class Request
    {
        public long requestId, fromId, toId;
        public int typeId;
    }

    /// <summary>
    /// What the app reported: kind "log" (analytics), "version" or "confirm" (a push offer).
    /// </summary>
    public record Event(long? memberId, string kind, string a = null, string b = null, string c = null);

    public class State
    {
        public DateTime referenceDate;
        public string currencyCode, secondaryCurrencyCode;
        public decimal secondaryRate;
        public List<Member> members;
        public Dictionary<long, List<AccountBalanceItemModel>> accounts;
        public List<string> freeCards;
        public List<PartnerModel> partners;
        public List<CategoryModel> categories;
        public List<OfferTypeGroupCategoryModel> offerTypes;
        public List<Tx> transactions;
        public List<TypeModel> savingTypes;
        public List<Offer> offers;
        public List<Club> clubs;
        public List<QuestionnaireModel> questionnaires;
        public Dictionary<int, List<CodeListItemModel>> codeLists;
        public List<PartnerActionModel> partnerActions;
        public List<KeyValueModel> config;
        public List<Request> requests;
        public List<Event> events = new();
        public Dictionary<string, (long memberId, DateTime until)> tokens = new();

        /// <summary>
        /// Reads a fresh state; the seed's dates are moved by the days from its referenceDate to today.
        /// </summary>
        public static State Load(string path, JsonSerializerSettings settings)
        {
            var s = JsonConvert.DeserializeObject<State>(File.ReadAllText(path), settings);
            var shift = DateTime.Today - s.referenceDate;
            // A transaction is numbered by its place, of type 1 (a purchase) and in the seed's currency
            // unless it says otherwise.
            foreach (var (t, i) in s.transactions.Select((t, i) => (t, i)))
            {
                var b = t.transactionBasicData;
                var m = s.Find(t.memberId);
                b.transactionId = i + 1;
                b.transactionType ??= new TransactionTypeModel { transactionTypeId = 1 };
                b.transactionDate += shift;
                b.partner = s.Partner(b.partner?.partnerId);
                b.currencyCode ??= s.currencyCode;
                b.memberBasicData = new MemberBasicDataModel { name = m.Answer(1), lastName = m.Answer(2), cards = m.cards };
                t.accountId = m.accountId;
                foreach (var x in t.savings ?? Array.Empty<TransactionSavingModel>()) x.currencyCode ??= s.currencyCode;
            }
            // Further instances of an offer carry only their code; the rest is the first instance's.
            foreach (var o in s.offers)
            {
                var first = s.offers.First(x => x.audienceOfferId == o.audienceOfferId);
                (o.typeId, o.partnerId, o.categories, o.offerMessage, o.offerMessageBrief) = (first.typeId, first.partnerId, first.categories, first.offerMessage, first.offerMessageBrief);
                o.showValidFrom = first.showValidFrom + (o == first ? shift : TimeSpan.Zero);
                o.showValidTo = first.showValidTo + (o == first ? shift : TimeSpan.Zero);
            }
            foreach (var a in s.accounts.Values.SelectMany(x => x).Select(x => x.paymentAccount))
            {
                a.redeemValidFrom += shift;
                a.redeemValidTo += shift;
            }
            // Questionnaire 109 (iOS) is the same registration form as 108 (Android).
            var ios = JsonConvert.DeserializeObject<QuestionnaireModel>(JsonConvert.SerializeObject(s.Form(108), settings), settings);
            ios.questionnaireId = 109;
            s.questionnaires.Add(ios);
            s.codeLists[66] = s.partners.Select(p => new CodeListItemModel { codeListItemId = p.partnerId, name = p.name }).ToList();
            return s;
        }

        /// <summary>
        /// Takes over every field of another state: tests start over from a fresh copy of the seed.
        /// </summary>
        public void Reset(State fresh)
        {
            foreach (var field in typeof(State).GetFields())
                field.SetValue(this, field.GetValue(fresh));
        }

        public Member Find(long id) => members.FirstOrDefault(m => m.memberId == id);

        public Member FindCard(string code) => members.FirstOrDefault(m => m.cards.Any(k => k.cardCode == code));

        public Member Main(long accountId) => members.FirstOrDefault(m => m.accountId == accountId && m.memberTypeId == 1 && !m.suspended);

        public PartnerModel Partner(int? id) => partners.FirstOrDefault(p => p.partnerId == id);

        public QuestionnaireModel Form(int? id) => questionnaires.FirstOrDefault(q => q.questionnaireId == id);

        public static IEnumerable<QuestionnaireItemModel> Items(QuestionnaireModel q) =>
            q.groups.SelectMany(g => g.items ?? Array.Empty<QuestionnaireItemModel>()).Where(i => i.questionId.HasValue);

        public MemberBasicDataModel Basic(Member m, bool cards = true) => new()
        {
            memberId = m.memberId,
            accountId = m.accountId,
            memberType = new MemberTypeModel { memberTypeId = m.memberTypeId },
            name = m.Answer(1),
            lastName = m.Answer(2),
            cards = cards ? m.cards : null,
            publicKey = m.publicKey,
            requirePasswordChange = m.requirePasswordChange,
            haveMandatoryData = Complete(Form(108), m.answers),
            termAgreement = m.Answer(13) == "1",
            privacyAgreement = m.Answer(203) == "1"
        };

        /// <summary>
        /// Signs the member in with a new token; rememberMe keeps it for 30 days, otherwise for one.
        /// </summary>
        public MemberBasicDataModel Login(Member m, bool rememberMe)
        {
            var token = new TokenModel { token = Guid.NewGuid().ToString("N"), expiryDate = DateTime.Now.AddDays(rememberMe ? 30 : 1) };
            tokens[token.token] = (m.memberId, token.expiryDate.Value);
            var basic = Basic(m);
            basic.token = token;
            return basic;
        }

        /// <summary>
        /// Opens a new account with an empty regular (type 1) payment account.
        /// </summary>
        public long NewAccount()
        {
            var id = accounts.Keys.Max() + 1;
            accounts[id] = new() { new() { amount = 0, paymentAccount = new() { name = "Bonus", paymentAccountType = new() { paymentAccountTypeId = 1 } } } };
            return id;
        }

        static bool Filled(QuestionnaireItemModel item, string value) =>
            !string.IsNullOrEmpty(value) && (item.controlType != "CHECKBOX" || value == "1");

        /// <summary>
        /// True when every REQUIRED question but the card (15) and the password (30) has its answer.
        /// </summary>
        public static bool Complete(QuestionnaireModel q, Dictionary<int, string> answers) =>
            Items(q).Where(i => i.questionId != 15 && i.questionId != 30 && i.validationRules?.Any(r => r.type == "REQUIRED") == true)
                .All(i => Filled(i, answers.GetValueOrDefault(i.questionId.Value)));

        public static bool MeetsPasswordPolicy(string password) =>
            password?.Length >= 8 && password.Any(char.IsUpper) && password.Any(char.IsLower) && password.Any(char.IsDigit);

        /// <summary>
        /// Checks the listed questions of the form against their rules, with all answers for the rules that
        /// look at other questions; gives the message of each question's first broken rule.
        /// </summary>
        public Dictionary<int, string> Validate(QuestionnaireModel q, IEnumerable<int> ids, Dictionary<int, string> all, Member self)
        {
            var errors = new Dictionary<int, string>();
            foreach (var item in Items(q).Where(i => ids.Contains(i.questionId.Value)))
            {
                var value = all.GetValueOrDefault(item.questionId.Value);
                var broken = item.validationRules?.FirstOrDefault(r => !Check(r, item, value, all, self));
                if (broken != null)
                {
                    errors[item.questionId.Value] = broken.message;
                }
            }
            return errors;
        }

        bool Check(QuestionnaireItemValidationRuleModel rule, QuestionnaireItemModel item, string value, Dictionary<int, string> all, Member self)
        {
            var data = rule.data == null ? null : JToken.FromObject((object)rule.data);
            bool Any() => data.Values<int>().Any(i => !string.IsNullOrEmpty(all.GetValueOrDefault(i)));
            bool In(IComparable x) => (data["min"] == null || x.CompareTo(data["min"].ToObject(x.GetType())) >= 0)
                && (data["max"] == null || x.CompareTo(data["max"].ToObject(x.GetType())) <= 0);
            var empty = string.IsNullOrEmpty(value);
            return rule.type switch
            {
                "REQUIRED" => Filled(item, value),
                "REQUIREDOR" => !empty || Any(),
                "REQUIREDWITH" => !empty || !Any(),
                "OPTIONALXOR" => empty || !Any(),
                _ when empty => true,
                "REGULAREXPRESSION" => Regex.IsMatch(value, (string)data),
                "LENGTHBOUNDS" => In(value.Length),
                "NUMBERBOUNDS" => int.TryParse(value, out var n) && In(n),
                "DATEBOUNDS" => DateTime.TryParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && In(d),
                "CHECK PASSWORD" => MeetsPasswordPolicy(value),
                "CHECK UNIQUE" => !members.Where(m => m != self).SelectMany(m => m.clubs.Values.Select(k => k.answers).Append(m.answers))
                    .Any(a => string.Equals(a.GetValueOrDefault(item.questionId.Value), value, StringComparison.OrdinalIgnoreCase)),
                _ => true
            };
        }
    }
}
