/*
 * Holds the signed-in member's session in static properties and persists it across app restarts.
 * The API token is kept in secure storage, while ids and profile fields are kept in Preferences.
 * SignIn and ChangePassword call the member service, pass the result to SetAuthenticatedMember,
 * then send the app-upgraded event and the Firebase token. At startup,
 * TryRestoreAuthenticatedMember rebuilds the session from storage, falling back to a legacy
 * preferences record. ClearAuthenticatedMember wipes it. A short sign-in history of card codes is
 * kept in the MonkeyCache barrel. Other code is told about changes through the MEMBER_DATA_UPDATED
 * and MEMBER_SIGNED_OUT messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache;
using MonkeyCache.FileStore;
using MiriRo.ServiceClients;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class AuthenticationContext
    {
        private static readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        private static readonly Services.IPreferencesService _preferencesService = DependencyServiceHelper.PreferencesService;

        /// <summary>
        /// Stores only the sign-in history. Session values use SecureStorage and Preferences
        /// instead.
        /// </summary>
        private static readonly IBarrel _barrelContext = Barrel.Current;

        private const string API_TOKEN_KEY = "api_token";
        private const string API_MEMBER_ID_KEY = "api_member_id";
        private const string API_ACCOUNT_ID_KEY = "api_account_id";

        private const string MEMBER_TYPE_ID_KEY = "member_type_id";
        private const string MEMBER_CARD_CODE_KEY = "member_card_code";
        private const string MEMBER_FIRST_NAME_KEY = "member_first_name";
        private const string MEMBER_LAST_NAME_KEY = "member_last_name";
        private const string MEMBER_PUBLIC_KEY_KEY = "member_public_key";

        private const string SIGN_IN_HISTORY_KEY = "sign_in_history";

        /// <summary>
        /// Based on CurrentMember rather than ApiToken, so it becomes true as soon as
        /// SetAuthenticatedMember or a successful restore creates the member.
        /// </summary>
        public static bool IsAuthenticated => CurrentMember != null;

        public static string ApiToken { get; private set; }

        public static long ApiMemberId { get; private set; }

        public static long ApiAccountId { get; private set; }

        public static MemberModel CurrentMember { get; private set; }

        public static async Task SignIn(string cardCode, string password)
        {
            // The member is stored and added to the sign-in history before the follow-up calls, so
            // those calls already run with the new session.
            SetAuthenticatedMember(await _memberServices.LoginAsync(cardCode, password, true), true);
            await App.TrySendAppUpgradedEvent();
            await FirebaseMessagingHelper.TrySendFirebaseToken();
        }

        public static async Task ChangePassword(string cardCode, string firstName, string lastName, DateTime? dateOfBirth, string password)
        {
            SetAuthenticatedMember(await _memberServices.ChangePasswordAsync(new MiriRo.ServiceClients.Models.PasswordChangeInputModel
            {
                cardCode = cardCode,
                name = firstName,
                lastName = lastName,
                birthDate = dateOfBirth,
                password = password
            }), true);

            await App.TrySendAppUpgradedEvent();
            await FirebaseMessagingHelper.TrySendFirebaseToken();
        }

        /// <summary>
        /// The server logout is attempted first and its failure is only logged. Local state is then
        /// cleared either way, so signing out still works offline.
        /// </summary>
        public static async Task ClearAuthenticatedMember(bool sendLogoutEvent = true)
        {
            //clear preferences
            if (sendLogoutEvent)
            {
                try
                {
                    await _memberServices.LogoutAsync();
                }
                catch (Exception e)
                {
                    ExceptionHelper.Log(e);
                }
            }

            ApiToken = null;
            ApiMemberId = 0;
            ApiAccountId = 0;
            CurrentMember = null;

            // The token is removed directly from SecureStorage, while the other keys come out of
            // Preferences. The sign-in history in the barrel is kept.
            SecureStorage.Remove(API_TOKEN_KEY);

            Preferences.Remove(API_MEMBER_ID_KEY);
            Preferences.Remove(API_ACCOUNT_ID_KEY);
            Preferences.Remove(MEMBER_TYPE_ID_KEY);
            Preferences.Remove(MEMBER_CARD_CODE_KEY);
            Preferences.Remove(MEMBER_FIRST_NAME_KEY);
            Preferences.Remove(MEMBER_LAST_NAME_KEY);
            Preferences.Remove(MEMBER_PUBLIC_KEY_KEY);

            // Sent after all storage is cleared, so anything that reacts to the message already
            // sees an unauthenticated context.
            MessagingCenter.Send(Application.Current, "MEMBER_SIGNED_OUT");
        }

        /// <summary>
        /// Merges a service response into the current session rather than replacing it. The token,
        /// member id and account id change only when the response contains them, so a response
        /// without a token keeps the existing one. The same CurrentMember instance is updated in
        /// place, so existing references see the new values. Throws ArgumentException when the
        /// response is null.
        /// </summary>
        public static void SetAuthenticatedMember(MiriRo.ServiceClients.Models.MemberBasicDataModel memberBasicData, bool addToSignInHistory = false)
        {
            if (memberBasicData == null)
            {
                throw new ArgumentException("Invalid memberBasicData");
            }

            /*
             * set values
             */

            if (!string.IsNullOrEmpty(memberBasicData.token?.token))
            {
                ApiToken = memberBasicData.token.token;
                SecureStorageHelper.Set(API_TOKEN_KEY, ApiToken);
            }

            if (memberBasicData.memberId.HasValue)
            {
                ApiMemberId = memberBasicData.memberId.Value;
                Preferences.Set(API_MEMBER_ID_KEY, ApiMemberId);
            }

            if (memberBasicData.accountId.HasValue)
            {
                ApiAccountId = memberBasicData.accountId.Value;
                Preferences.Set(API_ACCOUNT_ID_KEY, ApiAccountId);
            }

            /*
            * populate member object
            */

            if (CurrentMember == null)
            {
                // A member object is created only on first use. After that, the existing object is
                // reused and its fields are overwritten.
                CurrentMember = new MemberModel();
            }

            var memberCard = memberBasicData.cards?.FirstOrDefault();

            var memberModel = CurrentMember;
            // Marks the member as freshly synced; MemberModel.IsSynced stays true for five minutes
            // after this time.
            memberModel.LastSync = DateTime.Now;
            memberModel.Id = ApiMemberId;
            memberModel.AccountId = ApiAccountId;

            if (memberBasicData.memberType != null)
            {
                // Without a memberType in the response, the previous TypeId is kept. A memberType
                // with a null id sets it to 0.
                memberModel.TypeId = memberBasicData.memberType.memberTypeId ?? 0;
            }

            // Only the first card is used. With no cards, the card code and the collect and redeem
            // flags keep their previous values.
            if (memberCard != null)
            {
                memberModel.CardCode = memberCard.cardCode ?? string.Empty;
                memberModel.CanCollect = memberCard.canCollect.GetValueOrDefault();
                memberModel.CanRedeem = memberCard.canRedeem.GetValueOrDefault();
            }

            memberModel.FirstName = memberBasicData.name ?? string.Empty;
            memberModel.LastName = memberBasicData.lastName ?? string.Empty;
            memberModel.RequirePasswordChange = memberBasicData.requirePasswordChange.GetValueOrDefault();

            memberModel.HasMandatoryData = memberBasicData.haveMandatoryData.GetValueOrDefault();
            memberModel.HasTermAgreement = memberBasicData.termAgreement.GetValueOrDefault();
            memberModel.HasPrivacyAgreement = memberBasicData.privacyAgreement.GetValueOrDefault();

            memberModel.PublicKey = memberBasicData.publicKey ?? string.Empty;

            /*
             * set preferences
             */

            Preferences.Set(MEMBER_TYPE_ID_KEY, memberModel.TypeId);
            // Only the type, card code, names and public key are written here. The collect,
            // redeem, password and agreement flags live only in memory and return to their
            // defaults after a restore.
            Preferences.Set(MEMBER_CARD_CODE_KEY, memberModel.CardCode);
            Preferences.Set(MEMBER_FIRST_NAME_KEY, memberModel.FirstName);
            Preferences.Set(MEMBER_LAST_NAME_KEY, memberModel.LastName);
            Preferences.Set(MEMBER_PUBLIC_KEY_KEY, memberModel.PublicKey);

            /*
             * member sign in history
             */

            if (addToSignInHistory)
            {
                AddToSignInHistory(CurrentMember.CardCode);
            }

            MessagingCenter.Send(Application.Current, "MEMBER_DATA_UPDATED");
        }

        /// <summary>
        /// Returns true only when a token, a non-zero member id and a non-zero account id are all
        /// found. Storage is checked first and the legacy record second. The restored member's
        /// LastSync is left at its default, so IsSynced is false until fresh data is loaded.
        /// </summary>
        public static bool TryRestoreAuthenticatedMember()
        {
            // A token found in Preferences is moved into secure storage and removed from
            // Preferences. Later runs then read it only from secure storage.
            var apiToken = Preferences.Get(API_TOKEN_KEY, string.Empty);
            if (!string.IsNullOrEmpty(apiToken))
            {
                SecureStorageHelper.Set(API_TOKEN_KEY, apiToken);
                Preferences.Remove(API_TOKEN_KEY);
            }
            else
            {
                apiToken = SecureStorageHelper.Get(API_TOKEN_KEY);
            }

            var apiMemberId = Preferences.Get(API_MEMBER_ID_KEY, 0L);
            var apiAccountId = Preferences.Get(API_ACCOUNT_ID_KEY, 0L);

            if (string.IsNullOrEmpty(apiToken) || apiMemberId == 0 || apiAccountId == 0)
            {
                // The legacy path overwrites the three values only when its own record is
                // complete. Otherwise they are left as they were, and the check below returns
                // false.
                TryRestoreLegacyAuthenticatedMember(ref apiToken, ref apiMemberId, ref apiAccountId);
            }

            if (string.IsNullOrEmpty(apiToken) || apiMemberId == 0 || apiAccountId == 0)
            {
                return false;
            }

            ApiToken = apiToken;
            ApiMemberId = apiMemberId;
            ApiAccountId = apiAccountId;

            CurrentMember = new MemberModel
            {
                Id = ApiMemberId,
                AccountId = ApiAccountId,
                TypeId = Preferences.Get(MEMBER_TYPE_ID_KEY, 0),
                CardCode = Preferences.Get(MEMBER_CARD_CODE_KEY, string.Empty),
                FirstName = Preferences.Get(MEMBER_FIRST_NAME_KEY, string.Empty),
                LastName = Preferences.Get(MEMBER_LAST_NAME_KEY, string.Empty),
                PublicKey = Preferences.Get(MEMBER_PUBLIC_KEY_KEY, string.Empty)
            };

            return true;
        }

        /// <summary>
        /// Copies a complete legacy record into the current storage keys and adds its card to the
        /// sign-in history, so the member stays signed in. The public key is not migrated and is
        /// restored as an empty string.
        /// </summary>
        private static void TryRestoreLegacyAuthenticatedMember(ref string apiToken, ref long apiMemberId, ref long apiAccountId)
        {
            /* New REST API Essentials member migration.
                * Previously we used direct encrypted data serializations through preferences.
                * This was obviously an anti pattern and it was slow.
                * 
                * New approach is using:
                *      - SecureStorage for authentication token (encrypted by the platform)
                *      - Preferences for other data (it avoids unnecessary decryption/encryption)
                *      
                * Members won't have to sign in again, we'll migrate the existing session from the preferences.
                */

            var legacyMemberBasicData = _preferencesService.GetLegacyMemberInfo();

            if (legacyMemberBasicData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(legacyMemberBasicData.token?.token) || !legacyMemberBasicData.memberId.HasValue || !legacyMemberBasicData.accountId.HasValue)
            {
                return;
            }

            apiToken = legacyMemberBasicData.token.token;
            apiMemberId = legacyMemberBasicData.memberId.Value;
            apiAccountId = legacyMemberBasicData.accountId.Value;

            var apiMemberCard = legacyMemberBasicData.cards?.FirstOrDefault();

            var apiMemberCardCode = apiMemberCard?.cardCode ?? string.Empty;

            /*
            * set persisted values
            */

            SecureStorageHelper.Set(API_TOKEN_KEY, apiToken);

            Preferences.Set(API_MEMBER_ID_KEY, apiMemberId);
            Preferences.Set(API_ACCOUNT_ID_KEY, apiAccountId);

            Preferences.Set(MEMBER_TYPE_ID_KEY, legacyMemberBasicData.memberType?.memberTypeId ?? 0);
            Preferences.Set(MEMBER_CARD_CODE_KEY, apiMemberCardCode);
            Preferences.Set(MEMBER_FIRST_NAME_KEY, legacyMemberBasicData.name ?? string.Empty);
            Preferences.Set(MEMBER_LAST_NAME_KEY, legacyMemberBasicData.lastName ?? string.Empty);

            /*
             * member sign in history
             */

            AddToSignInHistory(apiMemberCardCode);
        }

        /// <summary>
        /// Requires ApiMemberId to be set by an earlier sign-in or restore. Offline, it returns
        /// without changing anything. Without the history flag, refreshing member data does not
        /// reorder the sign-in history.
        /// </summary>
        public static async Task LoadMemberBasicData()
        {
            if (!ConnectivityHelper.HasInternetAccess)
            {
                return;
            }

            SetAuthenticatedMember(await _memberServices.GetMemberBasicDataAsync(ApiMemberId));
        }

        /// <summary>
        /// Keeps the most recent cards first, without duplicates. For example, with history [A, B,
        /// C], signing in with B gives [B, A, C], and B gets a new timestamp because a new item
        /// replaces the old one.
        /// </summary>
        private static void AddToSignInHistory(string cardCode)
        {
            if (string.IsNullOrEmpty(cardCode))
            {
                return;
            }

            var historyItems = GetSignInHistory();

            var item = historyItems.FirstOrDefault(x => x.CardCode == cardCode);

            if (item != null)
            {
                historyItems.Remove(item);
            }

            historyItems.Insert(0, new SignInHistoryItemModel
            {
                CardCode = cardCode
            });

            // Caps the history at 10 entries; the oldest entries are dropped.
            historyItems = historyItems.Take(10).ToList();

            // Stored with a one-day expiry, and each new sign-in rewrites the whole list.
            _barrelContext.Add(SIGN_IN_HISTORY_KEY, historyItems, TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Returns a new, mutable list when nothing is stored or the stored value cannot be read,
        /// so callers never receive null.
        /// </summary>
        public static List<SignInHistoryItemModel> GetSignInHistory()
        {
            if (_barrelContext.Exists(SIGN_IN_HISTORY_KEY))
            {
                return _barrelContext.TryGet<List<SignInHistoryItemModel>>(SIGN_IN_HISTORY_KEY) ?? new List<SignInHistoryItemModel>();
            }

            return new List<SignInHistoryItemModel>();
        }
    }
}
