/*
 * Lazily resolves and caches process-wide service instances. Platform services (config, logger,
 * preferences) come from the Xamarin.Forms DependencyService. Each service client is constructed
 * with the ServiceClientConfig property, so the first use of any client also resolves the config.
 * Each property fills its backing field on first access and returns that same instance afterward.
 * A lookup that yields null is not cached and is retried on the next access.
 */
using MiriRo.ServiceClients;
using ZenbeNex.TelreRio.Services;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class DependencyServiceHelper
    {
        /// <summary>
        /// Backing caches for the properties below; each stays null until its property is first
        /// read.
        /// </summary>
        private static IServiceClientConfig serviceClientConfig;
        private static IFirebaseLogger firebaseLogger;
        private static IPreferencesService preferencesService;

        /// <summary>
        /// One cached client per service area. If a client's constructor throws, the assignment
        /// never happens, so the field stays null and the next access tries again.
        /// </summary>
        private static ICodeServicesClient codeServicesClient;
        private static IMobileServicesClient mobileServicesClient;
        private static IMemberServicesClient memberServicesClient;
        private static IAccountServicesClient accountServicesClient;
        private static ICampaignServicesClient campaignServicesClient;
        private static IQuestionnaireServicesClient questionnaireServicesClient;
        private static ITransactionServicesClient transactionServicesClient;
        private static IRequestServicesClient requestServicesClient;
        private static IClubServicesClient clubServicesClient;
        private static ILoyaltyAnalyticsServicesClient loyaltyAnalyticsServicesClient;
        private static IConfigServicesClient configServicesClient;

        /// <summary>
        /// Every client below is built from this config, so the config registration must be
        /// resolvable before any client is first used.
        /// </summary>
        public static IServiceClientConfig ServiceClientConfig
            => serviceClientConfig ?? (serviceClientConfig = DependencyService.Get<IServiceClientConfig>());

        /// <summary>
        /// Static, so other static helpers, including ExceptionHelper's field initializer, can
        /// reach the logger without an instance.
        /// </summary>
        public static IFirebaseLogger FirebaseLogger
            => firebaseLogger ?? (firebaseLogger = DependencyService.Get<IFirebaseLogger>());

        public static IPreferencesService PreferencesService
            => preferencesService ?? (preferencesService = DependencyService.Get<IPreferencesService>());

        /// <summary>
        /// Once created, a client is kept and never constructed again, even if config resolution
        /// would later return something else; the same pattern repeats for every client below.
        /// </summary>
        public static ICodeServicesClient CodeServicesClient
            => codeServicesClient ?? (codeServicesClient = new CodeServicesClient(ServiceClientConfig));

        public static IMobileServicesClient MobileServicesClient
            => mobileServicesClient ?? (mobileServicesClient = new MobileServicesClient(ServiceClientConfig));

        public static IMemberServicesClient MemberServicesClient
            => memberServicesClient ?? (memberServicesClient = new MemberServicesClient(ServiceClientConfig));

        public static IAccountServicesClient AccountServicesClient
            => accountServicesClient ?? (accountServicesClient = new AccountServicesClient(ServiceClientConfig));

        public static ICampaignServicesClient CampaignServicesClient
            => campaignServicesClient ?? (campaignServicesClient = new CampaignServicesClient(ServiceClientConfig));

        public static IQuestionnaireServicesClient QuestionnaireServicesClient
            => questionnaireServicesClient ?? (questionnaireServicesClient = new QuestionnaireServicesClient(ServiceClientConfig));

        public static ITransactionServicesClient TransactionServicesClient
            => transactionServicesClient ?? (transactionServicesClient = new TransactionServicesClient(ServiceClientConfig));

        public static IRequestServicesClient RequestServicesClient
            => requestServicesClient ?? (requestServicesClient = new RequestServicesClient(ServiceClientConfig));

        public static IClubServicesClient ClubServicesClient
            => clubServicesClient ?? (clubServicesClient = new ClubServicesClient(ServiceClientConfig));

        public static ILoyaltyAnalyticsServicesClient LoyaltyAnalyticsServicesClient
            => loyaltyAnalyticsServicesClient ?? (loyaltyAnalyticsServicesClient = new LoyaltyAnalyticsServicesClient(ServiceClientConfig));

        public static IConfigServicesClient ConfigServicesClient
            => configServicesClient ?? (configServicesClient = new ConfigServicesClient(ServiceClientConfig));

    }
}
