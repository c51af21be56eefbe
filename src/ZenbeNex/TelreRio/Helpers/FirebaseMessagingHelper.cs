/*
 * Connects the push-notification plugin's events to the backend services. After Initialize
 * subscribes the three handlers, a token refresh leads to TrySendFirebaseToken. That method sends
 * the token only when it differs from the last one stored in Preferences, and then calls
 * TrySendNotificationsStatus, which sends at most once per 1440 minutes. Received and opened
 * notifications that carry an offer id and a channel id are confirmed with separate status codes.
 * TryRefreshToken re-registers with the plugin only when the remote configuration asks for it.
 * Every public entry point does nothing unless the member is signed in and online.
 */
using MiriRo.ServiceClients;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class FirebaseMessagingHelper
    {
        //
        // FIREBASE CAMPAIGN STATUS CODES
        //
        private const string SOURCE_STATUS_RECEIVED = "3"; // Primljena poruka
        /// <summary>
        /// OnNotificationReceived passes SOURCE_STATUS_RECEIVED as the third argument of
        /// ConfirmSubjectOfferAsync, and OnNotificationOpened passes this code.
        /// </summary>
        private const string SOURCE_STATUS_OPENED = "4"; // Pročitana poruka

        //
        // PREFERENCES KEYS
        //
        private const string PUSH_SUBJECT_OFFER_ID_KEY = "pushSubjectOfferId";
        /// <summary>
        /// Both keys are looked up in the notification's data dictionary, and both values must be
        /// strings that parse as numbers before an offer is confirmed.
        /// </summary>
        private const string PUSH_CHANNEL_ID_KEY = "pushChannelId";
        /// <summary>
        /// Holds the last token that SetMessagingTokenAsync accepted, so an unchanged token is not
        /// sent again.
        /// </summary>
        private const string PREF_MESSAGING_TOKEN_KEY = "FirebaseMessagingHelper.messaging_token";
        /// <summary>
        /// Written after each TryRefreshToken attempt that gets past the sign-in and connectivity
        /// checks.
        /// </summary>
        private const string PREF_CHECK_TOKEN_STAMP_KEY = "FirebaseMessagingHelper.CheckTokenStamp";
        private const string PREF_NOTIFICATIONS_STATUS_SEND_STAMP_KEY = "FirebaseMessagingHelper.NotificationStatusSendStamp";

        //
        // MAGIC NUMBERS
        //
        private const int CHECK_TOKEN_FREQUENCY_MINUTES = 60; // 1 hour
        /// <summary>
        /// TrySendNotificationsStatus compares the minutes since its last successful send against
        /// this value.
        /// </summary>
        private const int NOTIFICATIONS_STATUS_SEND_FREQUENCY_MINUTES = 1440; // 24 hours

        //
        // CONTEXTS
        //
        private static readonly IMobileServicesClient _mobileServices = DependencyServiceHelper.MobileServicesClient;
        /// <summary>
        /// All four clients are resolved once, when the class is first used, and are then shared by
        /// every method here.
        /// </summary>
        private static readonly ICampaignServicesClient _campaignServices = DependencyServiceHelper.CampaignServicesClient;
        private static readonly IPreferencesService _preferencesService = DependencyServiceHelper.PreferencesService;
        private static readonly IConfigServicesClient _configServices = DependencyServiceHelper.ConfigServicesClient;

        //
        // PROPERTIES
        //
        private static DateTime CheckTokenStamp
        {
            // The stamp is stored as ticks. A missing key yields 0 ticks, which is
            // DateTime.MinValue, so the first elapsed-time check always counts as overdue.
            get => new DateTime(Preferences.Get(PREF_CHECK_TOKEN_STAMP_KEY, 0L));
            set => Preferences.Set(PREF_CHECK_TOKEN_STAMP_KEY, value.Ticks);
        }
        private static DateTime NotificationStatusSendStamp
        {
            get => new DateTime(Preferences.Get(PREF_NOTIFICATIONS_STATUS_SEND_STAMP_KEY, 0L));
            set => Preferences.Set(PREF_NOTIFICATIONS_STATUS_SEND_STAMP_KEY, value.Ticks);
        }

        //
        // METHODS
        //
        public static void Initialize()
        {
            // Without a plugin instance nothing is subscribed, and no handler below will ever run.
            if (Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current is null)
                return;

            // Unregister events in case of urgent restart
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh -= OnTokenRefresh;
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived -= OnNotificationReceived;
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened -= OnNotificationOpened;

            // Register events
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += OnTokenRefresh;
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationReceived += OnNotificationReceived;
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnNotificationOpened += OnNotificationOpened;
        }
        
        /// <summary>
        /// Returns true only when re-registration was started. It returns false when signed out,
        /// offline, on an error, or when the flag is absent.
        /// </summary>
        public static async Task<bool> TryRefreshToken()
        {
            if (!AuthenticationContext.IsAuthenticated)
                return false;

            if (!ConnectivityHelper.HasInternetAccess)
                return false;

            try
            {
                // Any null in the chain (no list, no "refreshToken" entry, or a null value) makes
                // the comparison false. Only the exact text "true" triggers re-registration.
                if ((await _configServices.GetConfigurationParameters())?.FirstOrDefault(x => x.key == "refreshToken")?.value == "true")
                {
                    // OnTokenRefresh is detached while unregistering and attached again before
                    // RegisterForPushNotifications, so a token refresh during registration still
                    // reaches TrySendFirebaseToken.
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh -= OnTokenRefresh;
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.UnregisterForPushNotifications();
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.OnTokenRefresh += OnTokenRefresh;
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.RegisterForPushNotifications();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged, and the method falls through to return false.
                ExceptionHelper.Log(ex);
            }
            finally
            {
                // The finally block stamps success, failure and the no-flag case alike.
                CheckTokenStamp = DateTime.Now;
            }

            return false;
        }
        
        public static async Task TrySendFirebaseToken()
        {
            if (!AuthenticationContext.IsAuthenticated)
                return;

            if (!ConnectivityHelper.HasInternetAccess)
                return;

            // The default is an empty string, so on first use any non-empty token counts as new.
            var sentMessagingToken = Preferences.Get(PREF_MESSAGING_TOKEN_KEY, string.Empty);
            string messagingToken = null;

            try
            {
                // Reading Token can throw. In that case messagingToken stays null, and the send
                // below is skipped.
                messagingToken = Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token;
            }
            catch(Exception ex)
            {
                ExceptionHelper.Log(ex);
            }

            if (!string.IsNullOrEmpty(messagingToken) && sentMessagingToken != messagingToken)
            {
                try
                {
                    // Only store when operation was successful
                    await _mobileServices.SetMessagingTokenAsync(messagingToken);
                    // TrySendNotificationsStatus catches its own exceptions and applies its own
                    // 24-hour gate, so this call may send nothing.
                    await TrySendNotificationsStatus();
                    // The token is stored only after the send succeeds. If SetMessagingTokenAsync
                    // throws, the stored token still differs, and the next call retries.
                    Preferences.Set(PREF_MESSAGING_TOKEN_KEY, messagingToken);
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                }
            }
        }

        /// <summary>
        /// The stamp is updated only after a successful send, so a failed send is retried on the
        /// next call. For example, after a send at 10:00, a call at 23:00 sees 780 minutes, which
        /// is below 1440, and returns.
        /// </summary>
        public static async Task TrySendNotificationsStatus()
        {
            if (!AuthenticationContext.IsAuthenticated)
                return;

            if (!ConnectivityHelper.HasInternetAccess)
                return;

            if ((DateTime.Now - NotificationStatusSendStamp).TotalMinutes < NOTIFICATIONS_STATUS_SEND_FREQUENCY_MINUTES)
                return;

            try
            {
                var notificationsStatus = await _preferencesService.GetNotificationsStatus();
                await _mobileServices.SetMessagingTokenStatusAsync(notificationsStatus);
                NotificationStatusSendStamp = DateTime.Now;
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }
        
        /// <summary>
        /// The handler is async void, so an exception escaping it could not be caught by the
        /// plugin. That is why everything is wrapped and logged here.
        /// </summary>
        private static async void OnTokenRefresh(object sender, Plugin.FirebasePushNotification.FirebasePushNotificationTokenEventArgs args)
        {
            try
            {
                await TrySendFirebaseToken();
            }
            catch(Exception ex)
            {
                // Just log silently
                ExceptionHelper.Log(ex);
            }
        }

        /// <summary>
        /// Payloads without both ids are ignored silently. For example, data with
        /// pushSubjectOfferId "12345" and pushChannelId "2" results in
        /// ConfirmSubjectOfferAsync(12345, 2, SOURCE_STATUS_RECEIVED).
        /// </summary>
        private static async void OnNotificationReceived(object sender, Plugin.FirebasePushNotification.FirebasePushNotificationDataEventArgs args)
        {
            if (!AuthenticationContext.IsAuthenticated)
                return;

            if (!ConnectivityHelper.HasInternetAccess)
                return;

            var data = args?.Data;

            if (data is null)
                return;

            if (!data.TryGetValue(PUSH_SUBJECT_OFFER_ID_KEY, out var subjectOfferIdRaw))
                return;

            // The type pattern rejects both null and non-string values.
            if (!(subjectOfferIdRaw is string subjectOfferIdKeyStr))
                return;

            // Text such as "12a", or a number beyond the range of long, fails to parse and ends
            // processing.
            if (!long.TryParse(subjectOfferIdKeyStr ?? string.Empty, out var subjectOfferId))
                return;

            if (!data.TryGetValue(PUSH_CHANNEL_ID_KEY, out var channelIdRaw))
                return;

            if (!(channelIdRaw is string channelIdStr))
                return;

            if (!int.TryParse(channelIdStr ?? string.Empty, out int channelId))
                return;

            try
            {
                await _campaignServices.ConfirmSubjectOfferAsync(subjectOfferId, channelId, SOURCE_STATUS_RECEIVED);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        /// <summary>
        /// Navigation runs before the offer ids are checked. Any payload with data moves the app to
        /// a screen, even when it carries no offer to confirm.
        /// </summary>
        private static async void OnNotificationOpened(object sender, Plugin.FirebasePushNotification.FirebasePushNotificationResponseEventArgs args)
        {
            if (!AuthenticationContext.IsAuthenticated)
                return;

            if (!ConnectivityHelper.HasInternetAccess)
                return;

            var data = args?.Data;

            if (data is null)
                return;

            await NavigationHelper.GoToScreenAsync(data);

            if (!data.TryGetValue(PUSH_SUBJECT_OFFER_ID_KEY, out var subjectOfferIdRaw))
                return;

            if (!(subjectOfferIdRaw is string subjectOfferIdKeyStr))
                return;

            if (!long.TryParse(subjectOfferIdKeyStr ?? string.Empty, out var subjectOfferId))
                return;

            if (!data.TryGetValue(PUSH_CHANNEL_ID_KEY, out var channelIdRaw))
                return;

            if (!(channelIdRaw is string channelIdStr))
                return;

            if (!int.TryParse(channelIdStr ?? string.Empty, out int channelId))
                return;

            try
            {
                // The same ids as on receipt are confirmed again, this time with the opened code.
                await _campaignServices.ConfirmSubjectOfferAsync(subjectOfferId, channelId, SOURCE_STATUS_OPENED);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }
    }
}
