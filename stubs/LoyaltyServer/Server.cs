// Backend stand-in (stubs/LoyaltyServer): every endpoint that MiriRo.ServiceClients calls, working on the State.
using System.Globalization;
using System.Text;
using MiriRo.ServiceClients.Converters;
using MiriRo.ServiceClients.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoyaltyServer
{
    /// <summary>
    /// A started stand-in: its address and its state; disposing stops it.
    /// </summary>
    public sealed class Server : IAsyncDisposable
    {
        /// <summary>
        /// The clients' JSON: dates as "dd.MM.yyyy HH:mm:ss" both ways.
        /// </summary>
        public static readonly JsonSerializerSettings Json = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new DateTimeConverter("dd.MM.yyyy HH:mm:ss") { Culture = CultureInfo.InvariantCulture } }
        };

        private readonly WebApplication _app;
        private readonly SemaphoreSlim _gate = new(1);
        private string _seedPath;

        public State State { get; }

        public string Url => _app.Urls.First();

        private Server(WebApplication app, State state)
        {
            _app = app;
            State = state;
        }

        /// <summary>
        /// Builds and starts the stand-in with a fresh copy of the seed: args as for ASP.NET Core (--urls),
        /// and --seed for another seed file than seed.json beside the server.
        /// </summary>
        public static async Task<Server> StartAsync(params string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var seedPath = app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var server = new Server(app, State.Load(seedPath, Json)) { _seedPath = seedPath };
            server.Map();
            await app.StartAsync();
            return server;
        }

        /// <summary>
        /// Starts over from a fresh copy of the seed, as at start.
        /// </summary>
        public void Reseed() => State.Reset(State.Load(_seedPath, Json));

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static IResult J(object body, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(body, Json), "application/json", Encoding.UTF8, status);

        private static IResult Err(int status, string message) => J(new ErrorModel { code = status.ToString(), message = message }, status);

        private static readonly IResult Forbidden = Err(403, "Nemate ovlasti za ovu radnju.");

        private static IResult Invalid(Dictionary<int, string> errors) => J(new ChangeValidationErrorModel
        {
            applicationFormAnswers = errors.Select(e => new ApplicationFormAnswerModel { questionId = e.Key, status = new StatusModel { statusId = 400, name = e.Value } })
        }, 400);

        private static async Task<T> Body<T>(HttpContext c) =>
            JsonConvert.DeserializeObject<T>(await new StreamReader(c.Request.Body).ReadToEndAsync(), Json);

        private static Dictionary<int, string> Answers(IEnumerable<ApplicationFormAnswerInputModel> answers) =>
            (answers ?? Array.Empty<ApplicationFormAnswerInputModel>()).Where(a => a.applicationFormQuestionId.HasValue)
                .GroupBy(a => a.applicationFormQuestionId.Value).ToDictionary(g => g.Key, g => g.Last().answer);

        private static int? Int(HttpContext c, string key) => int.TryParse(c.Request.Query[key], out var v) ? v : null;

        private static Member Me(HttpContext c) => (Member)c.Items["member"];

        /// <summary>
        /// The member whose live token the call carries as "Authorization: Bearer", or null.
        /// </summary>
        private Member Caller(HttpContext c)
        {
            var auth = c.Request.Headers.Authorization.ToString();
            var m = auth.StartsWith("Bearer ") && State.tokens.TryGetValue(auth.Substring(7), out var t) && t.until > DateTime.Now ? State.Find(t.memberId) : null;
            return m?.suspended == false ? m : null;
        }

        /// <summary>
        /// 403 unless the member id is the caller's own.
        /// </summary>
        private static IResult Deny(HttpContext c, long memberId) => Me(c).memberId == memberId ? null : Forbidden;

        private void Map()
        {
            var s = State;
            _app.Use(async (c, next) =>
            {
                await _gate.WaitAsync();
                try
                {
                    await next(c);
                }
                finally
                {
                    _gate.Release();
                }
            });

            // Calls without a member token.

            _app.MapGet("public/codebook.json", () => Results.Text(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "codebook.json")), "application/json", Encoding.UTF8));

            _app.MapPost("MemberServices/login", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                string password;
                try
                {
                    password = Encoding.UTF8.GetString(Convert.FromBase64String(c.Request.Headers["password"].ToString()));
                }
                catch (FormatException)
                {
                    password = null;
                }
                var m = s.FindCard(c.Request.Headers["username"]);
                if (m == null || m.password != password) return Err(401, "Neispravan broj kartice ili lozinka.");
                if (m.suspended) return Err(401, "Vaše članstvo u programu je ugašeno.");
                return J(s.Login(m, form["rememberMe"] == "True"));
            });

            _app.MapPost("MemberServices/members", async (HttpContext c) =>
            {
                var request = await Body<RegistrationRequestModel>(c);
                var f = request?.applicationForm;
                var q = s.Form(f?.questionnaireId);
                if (q == null) return Err(404, "Upitnik ne postoji.");
                var answers = Answers(f.answers);
                var errors = s.Validate(q, answers.Keys.Concat(State.Items(new QuestionnaireModel { groups = q.groups.Take(1) }).Select(i => i.questionId.Value)), answers, null);
                var card = f.cards?.FirstOrDefault()?.cardCode;
                if (!string.IsNullOrEmpty(card) && !s.freeCards.Contains(card)) errors[15] = "Kartica ne postoji ili je već registrirana.";
                else if (string.IsNullOrEmpty(card) && f.generateCard != true) errors[15] = "Upišite broj kartice.";
                if (request.ignoreDuplicates != true && s.members.Any(m => m.Answer(1) == answers.GetValueOrDefault(1) && m.Answer(2) == answers.GetValueOrDefault(2) && m.Answer(3) == answers.GetValueOrDefault(3)))
                {
                    errors[1] = "Član s ovim podacima već postoji.";
                }
                if (errors.Count > 0) return Invalid(errors);
                var id = s.members.Max(m => m.memberId) + 1;
                var member = new Member
                {
                    memberId = id,
                    accountId = s.NewAccount(),
                    password = answers.GetValueOrDefault(30),
                    publicKey = Guid.NewGuid().ToString("N"),
                    cards = { new CardModel { cardCode = string.IsNullOrEmpty(card) ? (20010000000000 + id).ToString() : card, canCollect = true, canRedeem = true } }
                };
                answers.Remove(30);
                member.answers = answers;
                s.freeCards.Remove(card);
                s.members.Add(member);
                return J(s.Login(member, true));
            });

            _app.MapPut("MemberServices/members/password", async (HttpContext c) =>
            {
                var p = await Body<PasswordChangeInputModel>(c);
                var m = s.FindCard(p?.cardCode);
                bool Same(int q, string value) => string.Equals(m.Answer(q)?.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase);
                if (m == null || m.suspended || !Same(1, p.name) || !Same(2, p.lastName) || !Same(3, p.birthDate?.ToString("dd.MM.yyyy")))
                {
                    return Err(400, "Podaci se ne podudaraju s podacima člana.");
                }
                if (!State.MeetsPasswordPolicy(p.password)) return Err(400, "Lozinka ne zadovoljava sigurnosne standarde.");
                m.password = p.password;
                m.requirePasswordChange = false;
                return J(s.Login(m, true));
            });

            _app.MapGet("QuestionnaireServices/questionnaires/{id:int?}", (int? id) =>
                id == null || s.Form(id) != null ? J(new { questionnaires = s.questionnaires.Where(q => id == null || q.questionnaireId == id) }) : Err(404, "Upitnik ne postoji."));

            MapOffers(_app, "CampaignServices/offers/digital/nonmember", _ => null);

            // Guests' events (sign-in errors, registration) are logged too, without a member.
            _app.MapPost("LoyaltyAnalyticsServices/log", async (HttpContext c) =>
            {
                var e = await Body<JObject>(c);
                s.events.Add(new Event(Caller(c)?.memberId, "log", (string)e?["action"], (string)e?["category"], (string)e?["input"]));
                return Results.Ok();
            });

            // Calls of a signed-in member: the token goes as "Authorization: Bearer <token>".

            var signedIn = _app.MapGroup("").AddEndpointFilter(async (ic, next) =>
            {
                var m = Caller(ic.HttpContext);
                if (m == null) return Err(401, "Prijava je istekla. Prijavite se ponovno.");
                ic.HttpContext.Items["member"] = m;
                return await next(ic);
            });

            signedIn.MapPost("MemberServices/logOut", (HttpContext c) =>
            {
                s.tokens.Remove(c.Request.Headers.Authorization.ToString().Substring(7));
                return Results.Ok();
            });

            signedIn.MapPut("MemberServices/members/{id:long}", async (HttpContext c, long id) =>
            {
                if (Deny(c, id) is IResult denied) return denied;
                var m = Me(c);
                var change = await Body<ChangeDataRequestModel>(c);
                var q = s.Form(change?.questionnaireId);
                if (q == null) return Err(404, "Upitnik ne postoji.");
                var given = Answers(change.answers);
                given.Remove(15);
                given.Remove(30);
                var all = new Dictionary<int, string>(m.answers);
                foreach (var g in given) all[g.Key] = g.Value;
                var errors = s.Validate(q, given.Keys, all, m);
                if (errors.Count > 0) return Invalid(errors);
                m.answers = all;
                return J(s.Basic(m));
            });

            signedIn.MapPut("MemberServices/members/{id:long}/password", async (HttpContext c, long id) =>
            {
                if (Deny(c, id) is IResult denied) return denied;
                var m = Me(c);
                var p = await Body<PasswordChangeInputModel>(c);
                if (!string.IsNullOrEmpty(p?.oldPassword) && p.oldPassword != m.password) return Err(400, "Trenutna lozinka nije ispravna.");
                if (!State.MeetsPasswordPolicy(p?.password)) return Err(400, "Lozinka ne zadovoljava sigurnosne standarde.");
                m.password = p.password;
                m.requirePasswordChange = false;
                return J(s.Basic(m));
            });

            signedIn.MapGet("MemberServices/members/{id:long}/basic", (HttpContext c, long id) =>
                s.Find(id) is Member m && m.accountId == Me(c).accountId ? J(s.Basic(m)) : Forbidden);

            signedIn.MapGet("MemberServices/members/{id:long}/answers", (HttpContext c, long id) => Deny(c, id) ?? J(new MemberAnswersModel
            {
                applicationFormAnswers = Me(c).answers.Select(x => new ApplicationFormAnswerModel { questionId = x.Key, answer = x.Value })
            }));

            signedIn.MapGet("MemberServices/members/{id:long}/request", (HttpContext c, long id) => Deny(c, id) ?? J(new
            {
                requests = s.requests.Where(r => r.fromId == id || r.toId == id).Select(r => new RequestModel
                {
                    requestId = r.requestId,
                    requestDirection = new RequestDirectionModel { requestDirectionId = r.fromId == id ? 1 : 2 },
                    requestType = new RequestTypeModel { requestTypeId = r.typeId, name = r.typeId == 1 ? "Pridruživanje obitelji" : "Promjena glavnog člana" },
                    memberFrom = s.Basic(s.Find(r.fromId)),
                    memberTo = s.Basic(s.Find(r.toId))
                })
            }));

            signedIn.MapPut("MemberServices/members/{id:long}/mainMember", (HttpContext c, long id) =>
            {
                if (Deny(c, id) is IResult denied) return denied;
                var m = Me(c);
                if (m.memberTypeId == 1) return Err(400, "Već ste glavni član.");
                return Send(m, s.Main(m.accountId), 2);
            });

            signedIn.MapGet("MemberServices/members/{id:long}/club", (HttpContext c, long id) =>
            {
                if (Deny(c, id) is IResult denied) return denied;
                var m = Me(c);
                // Without a category the regular clubs (category 1) are listed.
                var clubs = s.clubs.Where(k => k.categoryId == (Int(c, "clubCategoryId") ?? 1)).ToList();
                return J(new MemberClubsModel
                {
                    membershipClubs = clubs.Where(k => m.clubs.ContainsKey(k.clubId.Value)).Select(k => ClubView(m, k)),
                    otherClubs = clubs.Where(k => !m.clubs.ContainsKey(k.clubId.Value)).Select(k => ClubView(m, k))
                });
            });

            signedIn.MapGet("MemberServices/members/{id:long}/restriction", (HttpContext c, long id) =>
                Deny(c, id) ?? J(new ChannelRestrictionsWrapperModel { channelRestrictions = Me(c).restrictions }));

            signedIn.MapPost("MemberServices/members/{id:long}/restriction", async (HttpContext c, long id) =>
            {
                if (Deny(c, id) is IResult denied) return denied;
                Me(c).restrictions = (await Body<ChannelRestrictionsWrapperModel>(c))?.channelRestrictions?.ToList() ?? new();
                return Results.Ok();
            });

            signedIn.MapPost("MemberServices/members/suspend", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                if (Deny(c, long.TryParse(form["memberId"], out var id) ? id : 0) is IResult denied) return denied;
                var m = Me(c);
                m.suspended = true;
                m.suspendReason = form["reason"];
                foreach (var t in s.tokens.Where(t => t.Value.memberId == m.memberId).ToList()) s.tokens.Remove(t.Key);
                return Results.Ok();
            });

            MapOffers(signedIn, "CampaignServices/offers/digital", Me);

            signedIn.MapPut("CampaignServices/offers/digital/{aid:long}/{inst:long}/favorite", (HttpContext c, long aid, long inst) =>
            {
                var m = Me(c);
                var o = Visible(m, c).FirstOrDefault(x => x.audienceOfferId == aid && x.subjectOfferInstance == inst);
                if (o == null) return Err(404, "Ponuda ne postoji.");
                if (c.Request.Query["isFavorite"] == "1") m.favorites.Add($"{aid}/{inst}");
                else m.favorites.Remove($"{aid}/{inst}");
                return J(OfferView(o, m, 0));
            });

            signedIn.MapPost("CampaignServices/offers/{id:long}/confirm", async (HttpContext c, long id) =>
            {
                var body = await Body<JObject>(c);
                s.events.Add(new Event(Me(c).memberId, "confirm", id.ToString(), (string)body?["channelId"], (string)body?["sourceStatusCode"]));
                return Results.Ok();
            });

            signedIn.MapPost("ClubServices/clubs/activate", (Delegate)((HttpContext c) => SaveClub(c, true)));

            signedIn.MapPost("ClubServices/clubs", (Delegate)((HttpContext c) => SaveClub(c, false)));

            signedIn.MapPut("ClubServices/clubs/deactivate", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                if (Deny(c, long.TryParse(form["memberId"], out var id) ? id : 0) is IResult denied) return denied;
                return Me(c).clubs.Remove(int.TryParse(form["clubId"], out var clubId) ? clubId : 0) ? Results.Ok() : Err(404, "Niste član ovog kluba.");
            });

            signedIn.MapGet("ClubServices/clubs/answers/{clubId:int}", (HttpContext c, int clubId) =>
                Deny(c, long.TryParse(c.Request.Query["inMemberId"], out var id) ? id : 0) ?? J(new
                {
                    applicationFormAnswers = (Me(c).clubs.GetValueOrDefault(clubId)?.answers ?? new()).Select(x => new ApplicationFormAnswerModel { questionId = x.Key, answer = x.Value })
                }));

            signedIn.MapGet("CodeServices/codes/{id:int?}", (int? id) => id == null || s.codeLists.ContainsKey(id.Value)
                ? J(new { codeLists = s.codeLists.Where(l => id == null || l.Key == id).Select(l => new CodeListModel { codeListItems = l.Value }) })
                : Err(404, "Šifrarnik ne postoji."));

            // A campaign's amount is what the caller's account has donated to it.
            signedIn.MapGet("CodeServices/partnerActions", (HttpContext c) => J(new
            {
                partnerActions = s.partnerActions.Select(p =>
                {
                    p.currencyCode = s.currencyCode;
                    p.amount = s.transactions.Where(t => t.accountId == Me(c).accountId && t.transactionBasicData.transactionType.transactionTypeId == 45
                        && t.transactionBasicData.partner?.partnerId == p.partner.partnerId).Sum(t => t.transactionBasicData.amount ?? 0);
                    return p;
                })
            }));

            signedIn.MapGet("ConfigServices/config", (HttpContext c) => J(new
            {
                configParams = s.config.Append(new KeyValueModel { key = "eligibleForTest", value = Me(c).eligibleForTest ? "true" : "false" })
            }));

            signedIn.MapPut("MobileServices/version", (HttpContext c) =>
            {
                s.events.Add(new Event(Me(c).memberId, "version", c.Request.Headers["api-version"], c.Request.Headers.UserAgent));
                return Results.Ok();
            });

            signedIn.MapPut("MobileServices/messagingToken", async (HttpContext c) =>
            {
                Me(c).messagingToken = (string)(await Body<JObject>(c))?["token"];
                return Results.Ok();
            });

            signedIn.MapPut("MobileServices/messagingToken/allowed/{allowed:bool}", (HttpContext c, bool allowed) =>
            {
                Me(c).notificationsAllowed = allowed;
                return Results.Ok();
            });

            signedIn.MapPut("RequestServices/requests/{id:long}", (HttpContext c, long id) => Answer(c, id, false, false));

            signedIn.MapPost("RequestServices/requests/{id:long}", (HttpContext c, long id) => Answer(c, id, true, true));

            signedIn.MapPost("RequestServices/requests/{id:long}/reject", (HttpContext c, long id) => Answer(c, id, true, false));

            signedIn.MapGet("TransactionServices/private/transactions", Transactions);

            signedIn.MapGet("TransactionServices/transactions", Transactions);

            signedIn.MapPost("TransactionServices/transactions/donation", async (HttpContext c) =>
            {
                var m = Me(c);
                var d = await Body<JObject>(c);
                var amount = (decimal?)d?["amount"] ?? 0;
                var partnerId = (int?)d?["partnerId"];
                var cardCode = (string)d?["cardCode"];
                if (!s.partnerActions.Any(p => p.partner.partnerId == partnerId)) return Err(404, "Akcija ne postoji.");
                var donor = s.FindCard(cardCode);
                if (donor == null || donor.accountId != m.accountId) return Err(403, "Kartica ne pripada Vašem računu.");
                var regular = s.accounts[m.accountId].Where(i => i.paymentAccount.paymentAccountType.paymentAccountTypeId == 1).ToList();
                var fail = amount <= 0 ? "Iznos mora biti veći od 0."
                    : amount > regular.Sum(i => i.amount ?? 0) ? "Nemate dovoljno sredstava na računu."
                    : donor.cards.First(k => k.cardCode == cardCode).canRedeem != true ? "Kartica ne dozvoljava iskorištavanje." : null;
                if (fail != null) return J(new TransactionResponseModel { resultCode = "ERROR", status = new StatusModel { statusId = 2, name = "Odbijeno", description = fail } });
                var left = amount;
                foreach (var i in regular)
                {
                    var take = Math.Min(left, i.amount ?? 0);
                    i.amount -= take;
                    left -= take;
                }
                var now = DateTime.Now;
                s.transactions.Add(new Tx
                {
                    memberId = donor.memberId,
                    accountId = m.accountId,
                    transactionBasicData = new TransactionBasicDataModel
                    {
                        transactionId = s.transactions.Max(t => t.transactionBasicData.transactionId) + 1,
                        transactionType = new TransactionTypeModel { transactionTypeId = 45 },
                        transactionDate = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)),
                        partner = s.Partner(partnerId),
                        memberBasicData = s.Basic(donor),
                        location = new LocationModel { displayName = "Mobilna aplikacija" },
                        amount = amount,
                        currencyCode = s.currencyCode
                    },
                    paymentAmount = amount,
                    paymentMethods = new[] { new TransactionPaymentMethodModel { name = "Bonus", amount = amount, currencyCode = s.currencyCode } }
                });
                return J(new TransactionResponseModel { resultCode = "OK", status = new StatusModel { statusId = 1, name = "OK", description = "Hvala na donaciji!" } });
            });

            signedIn.MapGet("AccountServices/accounts/{id:long}/members", (HttpContext c, long id) => id != Me(c).accountId ? Forbidden : J(new
            {
                members = s.members.Where(m => m.accountId == id && !m.suspended).OrderBy(m => m.memberTypeId).Select(m => s.Basic(m, c.Request.Query["includeCards"] == "True"))
            }));

            signedIn.MapPost("AccountServices/accounts/members", async (HttpContext c) =>
            {
                var body = await Body<AddMemberRequestModel>(c);
                if (Deny(c, body?.memberId ?? 0) is IResult denied) return denied;
                var target = s.FindCard(body.targetCardCode);
                if (target == null || target.suspended) return Err(404, "Kartica nije pronađena.");
                if (target.accountId == Me(c).accountId) return Err(400, "Već ste član ove obitelji.");
                return Send(Me(c), s.Main(target.accountId), 1);
            });

            // The main member removes an additional member; an additional member leaves. Either way the
            // member goes on alone, as the main member of a new account.
            signedIn.MapDelete("AccountServices/accounts/members/{id:long}", (HttpContext c, long id) =>
            {
                var m = Me(c);
                var target = s.Find(id);
                if (target == null || target.accountId != m.accountId) return Err(404, "Član nije pronađen.");
                if (target.memberTypeId == 1 || (target != m && m.memberTypeId != 1)) return Forbidden;
                target.accountId = s.NewAccount();
                target.memberTypeId = 1;
                return Results.Ok();
            });

            signedIn.MapGet("AccountServices/accounts/{id:long}/balance", (HttpContext c, long id) => id != Me(c).accountId ? Forbidden : J(new AccountBalanceModel
            {
                currencyCode = s.currencyCode,
                secondaryCurrencyCode = s.secondaryCurrencyCode,
                accountBalanceItems = s.accounts[id].Select(i =>
                {
                    i.secondaryAmount = Math.Round((i.amount ?? 0) * s.secondaryRate, 2);
                    i.displayAmount = i.amount;
                    i.secondaryDisplayAmount = i.secondaryAmount;
                    return i;
                })
            }));

            // Savings per year of the account's transactions: by saving type, and by partner.
            signedIn.MapGet("AccountServices/accounts/{id:long}/analytics/graph", (HttpContext c, long id) =>
            {
                if (id != Me(c).accountId) return Forbidden;
                IEnumerable<CodeValueModel> Sum(IEnumerable<TransactionSavingModel> savings) => savings
                    .GroupBy(x => s.savingTypes.FirstOrDefault(t => t.name == x.name)?.code ?? "0")
                    .Select(g => new CodeValueModel { code = g.Key, valueNumber = g.Sum(x => x.amount ?? 0) });
                return J(new
                {
                    data = s.transactions.Where(t => t.accountId == id && t.savings?.Any() == true)
                        .GroupBy(t => t.transactionBasicData.transactionDate.Value.Year).OrderBy(g => g.Key)
                        .Select(g => new AnalyticsModel
                        {
                            dateFrom = new DateTime(g.Key, 1, 1),
                            currencyCode = s.currencyCode,
                            data = Sum(g.SelectMany(t => t.savings)),
                            thresholdGroups = new[] { new AnalyticsThresholdGroupModel { partners = g.GroupBy(t => t.transactionBasicData.partner?.partnerId)
                                .Select(p => new AnalyticsPartnerModel { partnerId = p.Key, name = s.Partner(p.Key)?.name, data = Sum(p.SelectMany(t => t.savings)) }) } }
                        }),
                    savingTypes = s.savingTypes
                });
            });
        }

        /// <summary>
        /// The offers' basic, brief and detail calls, for members (under the member's token) and anonymously.
        /// </summary>
        private void MapOffers(IEndpointRouteBuilder routes, string path, Func<HttpContext, Member> member)
        {
            routes.MapPost(path + "/basic", async (HttpContext c) =>
            {
                var m = member(c);
                var f = await Body<JObject>(c) ?? new JObject();
                int[] Ids(string key) => f[key]?.Type == JTokenType.Array ? f[key].Values<int>().ToArray() : Array.Empty<int>();
                bool? Flag(string key) => f[key]?.Type == JTokenType.Boolean ? (bool)f[key] : null;
                var offers = Visible(m, c).Where(o => (Ids("partnerIds").Length == 0 || Ids("partnerIds").Contains(o.partnerId ?? 0))
                    && (Ids("categoryIds").Length == 0 || Ids("categoryIds").Intersect(o.categories ?? Array.Empty<int>()).Any())
                    && (Flag("isLandingPage") == null || Flag("isLandingPage") == o.isLandingPage)
                    && (f["offerTypeGroupCategoryId"]?.Type != JTokenType.Integer || (int)f["offerTypeGroupCategoryId"] == o.typeId))
                    .Select(o => (o, view: OfferView(o, m, 0)))
                    .Where(x => (Flag("isFavorite") == null || Flag("isFavorite") == x.view.isFavorite) && (Flag("isNew") == null || Flag("isNew") == x.view.isNew));
                return J(new
                {
                    offerGroups = offers.GroupBy(x => x.o.typeId).OrderBy(g => g.Key).Select(g => new DigitalSubjectOffersGroupedModel
                    {
                        offerTypeGroupCategory = State.offerTypes.FirstOrDefault(t => t.offerTypeGroupCategoryId == g.Key),
                        offers = g.Select(x => x.view),
                        categories = State.categories.Where(k => g.Any(x => x.o.categories?.Contains(k.categoryId ?? 0) == true)),
                        partners = State.partners.Where(p => g.Any(x => x.o.partnerId == p.partnerId))
                    })
                });
            });

            // Members ask for [{audienceOfferId, subjectOfferInstance}], anonymous callers for [audienceOfferId].
            routes.MapPost(path, async (HttpContext c) =>
            {
                var m = member(c);
                var ids = await Body<JArray>(c) ?? new JArray();
                var wanted = ids.Select(x => x.Type == JTokenType.Object ? ((long?)x["audienceOfferId"], (long?)x["subjectOfferInstance"]) : ((long?)x, null)).ToList();
                var found = Visible(m, c).Where(o => wanted.Any(w => w.Item1 == o.audienceOfferId && (w.Item2 ?? o.subjectOfferInstance) == o.subjectOfferInstance));
                if (m == null) found = found.GroupBy(o => o.audienceOfferId).Select(g => g.First());
                return J(new { subjectOffers = found.Select(o => OfferView(o, m, 1)) });
            });

            // Reading an offer's detail marks it as read (no longer new) for the member.
            routes.MapGet(path + (path.EndsWith("nonmember") ? "/{aid:long}" : "/{aid:long}/{inst:long}"), (HttpContext c, long aid, long? inst) =>
            {
                var m = member(c);
                var o = Visible(m, c).FirstOrDefault(x => x.audienceOfferId == aid && (inst == null || x.subjectOfferInstance == inst));
                if (o == null) return Err(404, "Ponuda ne postoji.");
                m?.read.Add($"{aid}/{o.subjectOfferInstance}");
                return J(OfferView(o, m, 2));
            });
        }

        /// <summary>
        /// Offers shown now; test offers only to members eligible for the test view whose request asks for it.
        /// </summary>
        private IEnumerable<Offer> Visible(Member m, HttpContext c) =>
            State.offers.Where(o => o.showValidFrom <= DateTime.Now && DateTime.Now <= o.showValidTo
                && (o.isTest != true || (m?.eligibleForTest == true && c.Request.Headers["test-mode"] == "true")));

        /// <summary>
        /// An offer as the member sees it; level 0 is the basic data, 1 adds the brief and 2 the full message.
        /// </summary>
        private static DigitalSubjectOfferModel OfferView(Offer o, Member m, int level) => new()
        {
            audienceOfferId = o.audienceOfferId,
            subjectOfferInstance = o.subjectOfferInstance,
            isTest = o.isTest,
            isFavorite = m?.favorites.Contains($"{o.audienceOfferId}/{o.subjectOfferInstance}"),
            isNew = m == null ? null : !m.read.Contains($"{o.audienceOfferId}/{o.subjectOfferInstance}"),
            offerCode = o.offerCode,
            showValidFrom = o.showValidFrom,
            showValidTo = o.showValidTo,
            categories = o.categories,
            partnerId = o.partnerId,
            offerMessageBrief = level > 0 ? o.offerMessageBrief : null,
            offerMessage = level > 1 ? o.offerMessage : null
        };

        private ClubModel ClubView(Member m, Club k)
        {
            var membership = m.clubs.GetValueOrDefault(k.clubId.Value);
            var answers = membership?.answers ?? new();
            return new ClubModel
            {
                clubBasicData = k,
                eligible = k.eligible,
                status = membership == null ? null : new StatusModel { statusId = membership.statusId, name = membership.statusId == 82 ? "Aktivan" : "Neaktivan" },
                haveMandatoryData = membership != null && State.Complete(State.Form(k.questionnaire?.questionnaireId), answers),
                termAgreement = answers.GetValueOrDefault(193) == "1",
                privacyAgreement = answers.GetValueOrDefault(205) == "1"
            };
        }

        /// <summary>
        /// Joining (activate) checks the whole form; a change needs an active membership and keeps the
        /// answers of read-only questions.
        /// </summary>
        private async Task<IResult> SaveClub(HttpContext c, bool activate)
        {
            var m = Me(c);
            var f = (await Body<ActivateClubRequestModel>(c))?.applicationForm;
            var club = State.clubs.FirstOrDefault(k => k.questionnaire?.questionnaireId == f?.questionnaireId);
            var q = State.Form(f?.questionnaireId);
            if (club == null || q == null) return Err(404, "Klub ne postoji.");
            if (!club.eligible) return Err(409, "Ne možete se učlaniti u ovaj klub.");
            var membership = m.clubs.GetValueOrDefault(club.clubId.Value);
            if (!activate && membership?.statusId != 82) return Err(409, "Niste član ovog kluba.");
            var given = Answers(f.answers);
            if (!activate)
            {
                foreach (var i in State.Items(q).Where(i => i.readOnly == true)) given.Remove(i.questionId.Value);
            }
            var all = new Dictionary<int, string>(membership?.answers ?? new());
            foreach (var g in given) all[g.Key] = g.Value;
            var errors = State.Validate(q, activate ? State.Items(q).Select(i => i.questionId.Value) : given.Keys, all, m);
            if (errors.Count > 0) return Invalid(errors);
            m.clubs[club.clubId.Value] = new ClubMembership { statusId = 82, answers = all };
            return Results.Ok();
        }

        private IResult Send(Member from, Member to, int typeId)
        {
            if (to == null) return Err(404, "Glavni član nije pronađen.");
            if (State.requests.Any(r => r.fromId == from.memberId && r.toId == to.memberId && r.typeId == typeId)) return Err(409, "Zahtjev je već poslan.");
            State.requests.Add(new Request { requestId = State.requests.Select(r => r.requestId).DefaultIfEmpty().Max() + 1, fromId = from.memberId, toId = to.memberId, typeId = typeId });
            return Results.Ok();
        }

        /// <summary>
        /// The receiver confirms or rejects a request, the sender cancels it. A confirmed join moves the
        /// sender into the receiver's account (its own account passes to its next member); a confirmed
        /// main-member request swaps the two members' roles.
        /// </summary>
        private IResult Answer(HttpContext c, long id, bool byReceiver, bool confirm)
        {
            var m = Me(c);
            var r = State.requests.FirstOrDefault(x => x.requestId == id);
            if (r == null) return Err(404, "Zahtjev nije pronađen.");
            if ((byReceiver ? r.toId : r.fromId) != m.memberId) return Forbidden;
            State.requests.Remove(r);
            var from = State.Find(r.fromId);
            if (confirm && r.typeId == 1)
            {
                if (from.memberTypeId == 1 && State.members.FirstOrDefault(x => x != from && x.accountId == from.accountId && !x.suspended) is Member next)
                {
                    next.memberTypeId = 1;
                }
                from.accountId = m.accountId;
                from.memberTypeId = 2;
            }
            else if (confirm && from.accountId == m.accountId)
            {
                from.memberTypeId = 1;
                m.memberTypeId = 2;
            }
            return Results.Ok();
        }

        /// <summary>
        /// The account's transactions, newest first, with every filter of the query and its paging
        /// (showItemsOnPage per page, showPageNumber from 1). Child transactions come only with
        /// getChildTransactions=True; period ordinal 1 is the current year, 2 the year before.
        /// </summary>
        private IResult Transactions(HttpContext c)
        {
            var query = c.Request.Query;
            if (!long.TryParse(query["accountId"], out var accountId) || accountId != Me(c).accountId) return Forbidden;
            DateTime? Date(string key) => DateTime.TryParseExact(query[key], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
            var types = query["transactionTypeId"].Select(int.Parse).ToList();
            var itemTypes = query["transactionItemTypeId"].Select(int.Parse).ToList();
            int? filter = Int(c, "transactionFilterTypeId"), period = Int(c, "accountPeriodId"), ordinal = Int(c, "accountPeriodOrdinal");
            var list = State.transactions.Where(t =>
            {
                var b = t.transactionBasicData;
                var redeem = b.transactionType?.transactionTypeId is 3 or 45;
                return t.accountId == accountId
                    && (Int(c, "partnerId") is not int p || b.partner?.partnerId == p)
                    && (Date("transactionDateFrom") is not DateTime from || b.transactionDate >= from)
                    && (Date("transactionDateTo") is not DateTime to || b.transactionDate <= to)
                    && (!long.TryParse(query["transactionId"], out var tid) || b.transactionId == tid)
                    && (string.IsNullOrEmpty(query["transactionCode"]) || t.transactionCode == query["transactionCode"])
                    && (string.IsNullOrEmpty(query["billCode"]) || t.billCode == query["billCode"])
                    && (types.Count == 0 || types.Contains(b.transactionType?.transactionTypeId ?? 0))
                    && (itemTypes.Count == 0 || itemTypes.Intersect(t.itemTypeIds ?? Array.Empty<int>()).Any())
                    && (t.parentId == null || query["getChildTransactions"] == "True")
                    && (Int(c, "paymentAccountId") is not int pa || t.paymentAccountId == pa)
                    && (Int(c, "stickerId") is not int st || t.stickerId == st)
                    && (Int(c, "thresholdGroupId") is not int tg || t.thresholdGroupId == tg)
                    && (period == null || b.transactionDate?.Year == period)
                    && (ordinal == null || b.transactionDate?.Year == DateTime.Today.Year - ordinal + 1)
                    && (filter == null || (filter == 2) == redeem);
            }).OrderByDescending(t => t.transactionBasicData.transactionDate).AsEnumerable();
            if (Int(c, "showItemsOnPage") is int size && size > 0)
            {
                list = list.Skip(((Int(c, "showPageNumber") ?? 1) - 1) * size).Take(size);
            }
            return J(new { transactions = list });
        }
    }
}
