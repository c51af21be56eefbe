/*
 * Route names used to open pages. Each value must stay unique, since a route is identified only by
 * its string.
 */
namespace ZenbeNex.TelreRio.Helpers
{
    public static class RoutesHelper
    {
        /// <summary>
        /// Main sections.
        /// </summary>
        public const string ROUTE_HOME = "home";
        public const string ROUTE_IN_STORE = "in_store";
        public const string ROUTE_SAVINGS = "savings";

        /// <summary>
        /// Signing in, sign-in history, password recovery and sign-up.
        /// </summary>
        public const string ROUTE_SIGN_IN = "signin";
        public const string ROUTE_SIGN_IN_HISTORY = "signin_history";
        public const string ROUTE_FORGOTTEN_PASSWORD = "forgottenpassword";
        public const string ROUTE_SIGN_UP = "signup";

        /// <summary>
        /// Account overview, with transaction filtering and details.
        /// </summary>
        public const string ROUTE_ACCOUNT = "account";
        public const string ROUTE_TRANSACTION_FILTERS = "transaction_filters";
        public const string ROUTE_TRANSACTION_DETAILS = "transaction_details";

        /// <summary>
        /// Profile and its subpages.
        /// </summary>
        public const string ROUTE_PROFILE = "profile";
        public const string ROUTE_CHANGE_PASSWORD = "change_password";
        public const string ROUTE_COMMUNICATION = "communication";
        public const string ROUTE_FAMILY = "family";

        /// <summary>
        /// Clubs, club deactivation, and offers with their carousel and filters.
        /// </summary>
        public const string ROUTE_CLUBS = "clubs";
        public const string ROUTE_CLUB_PROFILE = "club_profile";
        public const string ROUTE_CLUB_DEACTIVATION = "club_deactivation";
        public const string ROUTE_OFFERS = "offers";
        public const string ROUTE_OFFERS_CAROUSEL = "offers_carousel";
        public const string ROUTE_OFFERS_FILTERS = "offers_filters";

        /// <summary>
        /// Donations and HTML content pages.
        /// </summary>
        public const string ROUTE_DONATIONS = "donations";
        public const string ROUTE_DONATION = "donation";
        public const string ROUTE_HTML_CONTENT = "html_content";

        public const string ROUTE_BARCODE_DETAIL = "barcode_detail";

        /// <summary>
        /// Prize games and a single game's profile.
        /// </summary>
        public const string ROUTE_PRIZE_GAMES = "prize_games";
        public const string ROUTE_PRIZE_GAME_PROFILE = "prize_game_profile";

        /// <summary>
        /// Administration and account suspension.
        /// </summary>
        public const string ROUTE_ADMINISTRATION = "administration";
        public const string ROUTE_ACCOUNT_SUSPEND = "account_suspend";

        public const string ROUTE_OPEN_URL = "open_url";
    }
}
