/*
 * Keeps one shared copy of a codebook that is downloaded as JSON, held in memory and in a file
 * cache, and turned into lookup tables on request. Initialize starts a forced download at startup.
 * Each getter first calls EnsureCodebook, forcing a refetch when its own section is missing, and
 * then reads from the in-memory model. A successful fetch replaces the model, rewrites the cache
 * and broadcasts an update message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Stores
{
    public class CodebookStore : BaseStore
    {
        private const int SYNC_TRESHOLD_MINUTES = 5;
        const string CACHE_KEY = "codebook";
        const string REMOTE_URL = "https://www.loyaltycard.example/public/codebook.json";
        // The MIRIRO_CODEBOOK_URL setting points the download elsewhere (the start sets it to its backend).
        static string RemoteUrl => Environment.GetEnvironmentVariable("MIRIRO_CODEBOOK_URL") ?? REMOTE_URL;

        public const string MESSAGE_CODEBOOK_UPDATED = "MESSAGE_CODEBOOK_UPDATED"; 

        private static readonly HttpClient _httpClient = new HttpClient();

        private CodebookModel _codebookModel;

        private static CodebookStore _instance;
        private DateTime _lastSync = DateTime.MinValue;

        private CodebookStore()
        {
            // Loads any cached model so that getters have data before the first download finishes.
            if (_barrelContext.Exists(CACHE_KEY))
                _codebookModel = _barrelContext.TryGet<CodebookModel>(CACHE_KEY);
        }

        public static CodebookStore Instance => _instance ?? (_instance = new CodebookStore());


        public static async void Initialize()
        {
            await Instance.EnsureCodebook(true);
        }

        async Task EnsureCodebook(bool forcedFetch = false)
        {
            // A forced fetch skips only this freshness check; it is still subject to the
            // connectivity check and the throttle below.
            if (!_barrelContext.IsExpired(CACHE_KEY) && !forcedFetch && _codebookModel != null)
                return;

            if (!ConnectivityHelper.HasInternetAccess)
                return;

            // _lastSync starts at MinValue, so the first attempt always passes. After a success at
            // 10:00, any call at 10:03 returns here, because 3 is less than 5.
            if ((DateTime.Now - _lastSync).TotalMinutes < SYNC_TRESHOLD_MINUTES)
                return;

            try
            {
                var json = await _httpClient.GetStringAsync(RemoteUrl);
                var codebook = JsonConvert.DeserializeObject<CodebookModel>(json);

                // _lastSync is set only on success, so a failed download or parse leaves the old
                // model in place and does not start the throttle window.
                _codebookModel = codebook;
                // Once these 30 days pass, IsExpired makes the next call download again.
                _barrelContext.Add(CACHE_KEY, codebook, TimeSpan.FromDays(30));
                _lastSync = DateTime.Now;

                // The message is sent after the model and cache are updated, so subscribers that
                // call the getters see the new data.
                MessagingCenter.Send(this, MESSAGE_CODEBOOK_UPDATED);
            }
            catch
            {
            }
        }

        public async Task<IDictionary<string, SavingStyle>> GetSavingStyles()
        {
            await EnsureCodebook(_codebookModel?.SavingStyles == null);

            // ToDictionary throws on duplicate keys, and that exception reaches the caller.
            return _codebookModel?.SavingStyles?.ToDictionary(x => x.Code, x => x) ?? new Dictionary<string, SavingStyle>();
        }

        public async Task<IDictionary<int, OfferStickerStyle>> GetStickerStyles()
        {
            await EnsureCodebook(_codebookModel?.OfferStickerStyles == null);

            return _codebookModel?.OfferStickerStyles?.ToDictionary(x => x.OfferStickerStyleId, x => x) ?? new Dictionary<int, OfferStickerStyle>();
        }

        public async Task<IDictionary<int, PartnerCode>> GetPartnerCodes()
        {
            await EnsureCodebook(_codebookModel?.Partners == null);

            return _codebookModel?.Partners?.ToDictionary(x => x.PartnerId, x => x) ?? new Dictionary<int, PartnerCode>();
        }

        public async Task<IEnumerable<MobileAppMenuItem>> GetMenuItems(string menuGroupId = null)
        {
            await EnsureCodebook(_codebookModel?.MobileApp == null);

            // A null or empty id flattens the items of all groups. An id that matches no group
            // gives an empty sequence.
            var result = string.IsNullOrEmpty(menuGroupId) ?
                _codebookModel?.MobileApp?.MenuGroups?.SelectMany(x => x.Items) :
                _codebookModel?.MobileApp?.MenuGroups?.FirstOrDefault(x => x.Id == menuGroupId)?.Items;

            return result ?? Array.Empty<MobileAppMenuItem>();
        }

        public async Task<MobileAppHomeBanner> GetHomeBanner(bool forcedFetch = false)
        {
            await EnsureCodebook(forcedFetch);

            return _codebookModel?.MobileApp?.HomeBanner;
        }

        public async Task<MobileAppContentItem> GetContentItem(string key)
        {
            await EnsureCodebook(_codebookModel?.MobileApp?.ContentItems == null);

            return _codebookModel?.MobileApp?.ContentItems?.FirstOrDefault(x => x.Key == key);
        }
    }
}
