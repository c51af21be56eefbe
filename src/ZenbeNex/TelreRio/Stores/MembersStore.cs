/*
 * Keeps the signed-in member's account balance and request list in memory and in a keyed cache
 * with a five-minute lifetime. Each getter fetches from a service client when a refresh is called
 * for, caches and announces the result, and falls back to the cached copy when nothing is held in
 * memory. Subscribers learn of new values through MessagingCenter messages sent with the store as
 * sender. A sign-out message clears both in-memory fields but leaves the cached entries in place.
 */
using MonkeyCache.FileStore;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Stores
{
    /// <summary>
    /// Storage for member related data - account balance and requests
    /// </summary>
    public class MembersStore : BaseStore
    {
        /// <summary>
        /// Lifetime given to every cache entry this store writes.
        /// </summary>
        private const int CACHE_DURATION_IN_MINUTES = 5;

        private const string CACHE_KEY_ACCOUNTBALANCE = "account_balance";

        private const string CACHE_KEY_MEMBER_REQUESTS = "member_requests";

        /// <summary>
        /// Sent after a successful fetch and also when the balance is first read back from the
        /// cache.
        /// </summary>
        public const string MESSAGE_ACCOUNT_BALANCE_UPDATED = "MESSAGE_ACCOUNT_BALANCE_UPDATED";

        public const string MESSAGE_MEMBER_REQUESTS_UPDATED = "MESSAGE_MEMBER_REQUESTS_UPDATED";

        private AccountBalanceModel _accountBalance;

        /// <summary>
        /// Created on first use of Instance, with no locking around the check.
        /// </summary>
        private static MembersStore _instance;

        private IEnumerable<RequestModel> _memberRequests;

        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;

        private readonly IAccountServicesClient _accountServices = DependencyServiceHelper.AccountServicesClient;

        private MembersStore()
        {
            // Subscribing here ties sign-out handling to the single instance, so the fields are
            // cleared even if no getter is running.
            MessagingCenter.Subscribe<Application>(this, "MEMBER_SIGNED_OUT", OnMemberSignedOut);
        }

        public static MembersStore Instance => _instance ?? (_instance = new MembersStore());

        public async Task<AccountBalanceModel> GetAccountBalance(bool forceRefresh = false)
        {
            var cacheKey = CreateCacheKey(CACHE_KEY_ACCOUNTBALANCE);
            // forceRefresh only counts when CanTryOnline allows it; otherwise ShouldTryOnline
            // decides for this key.
            bool shouldRefresh() => (forceRefresh && CanTryOnline()) || ShouldTryOnline(cacheKey);

            if (shouldRefresh())
            {
                try
                {
                    // A null reply becomes an empty model, so a fetch never caches null. If the
                    // call throws, the handler runs and the earlier in-memory value is kept.
                    _accountBalance = await
                        _accountServices.GetAccountBalanceAsync(AuthenticationContext.CurrentMember.AccountId) ?? new AccountBalanceModel();

                    _barrelContext.Add(cacheKey, _accountBalance, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));
                    MessagingCenter.Send(this, MESSAGE_ACCOUNT_BALANCE_UPDATED);
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                } 
            }

            // The cache is read only while nothing is in memory, so a loaded value wins over the
            // cache until sign-out or a successful fetch replaces it.
            if (_accountBalance == null && _barrelContext.Exists(cacheKey))
            {
                _accountBalance = _barrelContext.TryGet<AccountBalanceModel>(cacheKey);
                // An entry that exists but reads back as null is dropped, and the call goes round
                // again with the same forceRefresh: online it fetches, offline it finds no entry.
                if (_accountBalance == null)
                {
                    _barrelContext.Empty(cacheKey);
                    return await GetAccountBalance(forceRefresh);
                }

                MessagingCenter.Send(this, MESSAGE_ACCOUNT_BALANCE_UPDATED);
            }
            // Callers never receive null; with no fetch and no cache entry they get a new empty
            // model.
            return _accountBalance ?? new AccountBalanceModel();
        }

        public async Task<IEnumerable<RequestModel>> GetMemberRequests(bool forceRefresh = false)
        {
            var cacheKey = CreateCacheKey(CACHE_KEY_MEMBER_REQUESTS);
            bool shouldRefresh() => (forceRefresh && CanTryOnline()) || ShouldTryOnline(cacheKey);

            if (shouldRefresh())
            {
                try
                {
                    // A null reply is stored as an empty array, so the cache and the field hold a
                    // sequence rather than null.
                    _memberRequests = await
                        _memberServices.MemberRequestsAsync(AuthenticationContext.ApiMemberId) ?? Array.Empty<RequestModel>();

                    _barrelContext.Add(cacheKey, _memberRequests, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));
                    MessagingCenter.Send(this, MESSAGE_MEMBER_REQUESTS_UPDATED);
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                }
            }

            // The same memory-first rule applies as for the balance. A cached entry that reads
            // back null is emptied, and the method retries with the same forceRefresh.
            if (_memberRequests == null && _barrelContext.Exists(cacheKey))
            {
                _memberRequests = _barrelContext.TryGet<IEnumerable<RequestModel>>(cacheKey);
                if (_memberRequests == null)
                {
                    _barrelContext.Empty(cacheKey);
                    return await GetMemberRequests(forceRefresh);
                }

                MessagingCenter.Send(this, MESSAGE_MEMBER_REQUESTS_UPDATED);
            }
            return _memberRequests ?? Array.Empty<RequestModel>();
        }

        public async Task<IEnumerable<RequestModel>> GetMemberIncommingRequests()
        {
            var all = await GetMemberRequests();
            // This reads requests without forcing a refresh. The Where is deferred, so the filter
            // runs each time the result is enumerated. A null direction passes null to
            // EnumHelper.Parse, with UNKNOWN as the fallback value.
            return all.Where(x => EnumHelper.Parse(x.requestDirection?.requestDirectionId, MemberRequestDirections.UNKNOWN) == MemberRequestDirections.Incomming);
        }

        private void OnMemberSignedOut(Application sender)
        {
            // Only memory is cleared; the cached entries are not emptied here.
            _accountBalance = null;
            _memberRequests = null;
        }
    }
}
