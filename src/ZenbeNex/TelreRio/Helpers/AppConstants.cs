/*
 * App-wide constants: preference keys, animation durations and the base web address.
 */
namespace ZenbeNex.TelreRio.Helpers
{
    public static class AppConstants
    {
        /// <summary>
        /// Keys for values stored in the app's preferences.
        /// </summary>
        public const string PREF_APP_VERSION_KEY = "app_version";
        public const string PREF_APP_TEST_MODE = "test_mode";

        public const int FLYOUT_DURATION = 200;

        public const int PAGE_TRANSITION_DURATION = 50;
        public const int POPUP_PAGE_TRANSITION_DURATION = 200;
        /// <summary>
        /// FadeInBehavior passes this to FadeTo, which takes milliseconds.
        /// </summary>
        public const int FADE_DURATION = 200;

        public const string BASE_WEB_URL = "https://www.loyaltyportal.example";
    }
}
