/*
 * Sends analytics events to the loyalty analytics service. Each event pairs a category constant
 * with an action constant. An event can also carry one input string, built from a format constant
 * and its values. Every call goes through TrySendEvent. It does nothing when offline, and it logs
 * any failure instead of throwing, so callers can fire events without checking connectivity or
 * handling errors.
 */
using System;
using MiriRo.ServiceClients;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every event sent afterwards.
        /// </summary>
        private static readonly ILoyaltyAnalyticsServicesClient analyticsServices = DependencyServiceHelper.LoyaltyAnalyticsServicesClient;

        #region Categories

        public const string C_LOGIN = "login";
        public const string C_USER = "user";
        public const string C_RESET_PASSWORD = "reset_password";
        public const string C_REGISTRATION = "registration";
        public const string C_MISSING_DATA = "missing_data";
        public const string C_HOMEPAGE = "homepage";
        public const string C_COUPONS = "coupons";
        public const string C_OFFERS = "offers";
        public const string C_NEWS = "news";
        public const string C_CLUBS = "clubs";
        public const string C_CLUB_PROFILE = "club_profile";
        public const string C_TRANSACTIONS = "transactions";
        public const string C_MY_PROFILE = "my_profile";
        public const string C_ACCOUNT_INFO = "account_info";
        public const string C_CONTACT_CONSENTS = "contact_consents";
        public const string C_CHANGE_PASSWORD = "change_password";
        public const string C_IN_STORE = "in_store";
        public const string C_SAVINGS = "savings";
        public const string C_DONATIONS = "donations";
        public const string C_DONATION = "donation";
        public const string C_ABOUT_PROGRAM = "about_program";
        public const string C_PROGRAM_REGULATIONS = "program_regulations";
        public const string C_FAQ = "faq";
        public const string C_PARTNERS = "partners";
        public const string C_PRIZE_GAMES = "prize_game_list";
        public const string C_PRIZE_GAME_PROFILE = "prize_game";
        public const string C_PROFILE_ADMINISTRATION = "profile_administration";
        public const string C_MEMBER_DELETION = "member_deletion";

        #endregion

        #region Actions

        public const string A_OPEN_PAGE = "open_page";
        public const string A_SCAN_BARCODE = "scan_barcode";
        public const string A_SIGN_IN = "sign_in";
        public const string A_SIGN_IN_ERROR = "sign_in_error";
        public const string A_RESET = "reset";
        public const string A_RESET_ERROR = "reset_error";
        public const string A_POSTPONE = "postpone";
        public const string A_EDIT = "edit";
        public const string A_REGISTER = "register";
        public const string A_SAVE = "save";
        public const string A_CARD_ROTATION = "card_rotation";
        public const string A_OPEN_DETAILS = "open_details";
        public const string A_ADD_FAVORITES = "add_favorites";
        public const string A_REMOVE_FAVORITES = "remove_favorites";
        public const string A_CLICK_THROUGH = "click_through";
        public const string A_SHOW_LIST = "show_list";
        public const string A_MAIN_MEMBER_REQUEST = "main_member_request";
        public const string A_JOIN_ACCOUNT = "join_account";
        public const string A_REMOVE_MEMBER = "remove_member";
        public const string A_SIGN_OUT = "sign_out";
        public const string A_DONATE = "donate";
        public const string A_CLICK_BANNER = "click_banner";
        public const string A_DELETE_MEMBER = "delete_member";

        #endregion

        #region Formats

        /// <summary>
        /// Each format has a single {0} placeholder. For example, formatting I_CLUB_ID with "42"
        /// gives "club_id=42".
        /// </summary>
        public const string I_CARD_CODE = "card_code={0}";
        public const string I_STEP = "step={0}";
        public const string I_AUDIENCE_OFFER_ID = "audience_offer_id={0}";
        public const string I_CLUB_ID = "club_id={0}";
        public const string I_YEAR = "year={0}";
        public const string I_PARTNER_ID = "partner_id={0}";
        public const string I_CONTEXT = "context={0}";

        #endregion

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its completion, and the
        /// network call runs in the background. Pass inputFormat as null or empty to send no input
        /// at all; any inputValues are then ignored.
        /// </summary>
        public static async void TrySendEvent(string category, string action, string inputFormat = null,
            params string[] inputValues)
        {
            // When there is no internet access, the event is dropped rather than queued.
            if (!ConnectivityHelper.HasInternetAccess)
            {
                return;
            }

            try
            {
                string input = null;

                // Formatting runs inside the try, so a FormatException is logged like any other
                // failure. That exception happens when there are fewer inputValues than
                // placeholders, for example I_STEP with no values.
                if (!string.IsNullOrEmpty(inputFormat))
                {
                    input = string.Format(inputFormat, inputValues);
                }

                // The service method takes the action first and the category second, the reverse
                // of this method's parameter order.
                await analyticsServices.LogEvent(action, category, input);
            }
            catch (Exception e)
            {
                // Both service and formatting failures end here, so analytics never interrupts the
                // caller.
                ExceptionHelper.Log(e);
            }
        }
    }
}
