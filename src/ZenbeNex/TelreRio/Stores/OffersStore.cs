/*
 * Caches the current member's offers at three levels. The basic list of grouped offers is held in
 * memory and in the cache. Brief and detail templates are cached per offer, under keys built from
 * audienceOfferId and subjectOfferInstance. GetBasicData loads the list. Brief and detail reads,
 * and favorite changes, fetch offers from the campaign service and copy their fields onto the
 * matching list entry through UpdateBasicData. StoreBasicData then rewrites the list and notifies
 * subscribers. Every lookup by id goes through FindOffer, so GetDetailedData and SetFavorite throw
 * unless the list has been loaded first.
 */
using MonkeyCache.FileStore;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Stores
{
    /// <summary>
    /// Storage for Offers - basic, brief and detailed data for all offers
    /// </summary>
    public sealed class OffersStore : BaseStore
    {
        /// <summary>
        /// Lifetime applied to the basic list and to every brief and detail entry.
        /// </summary>
        private const int CACHE_DURATION_IN_MINUTES = 5;

        private const string CACHE_KEY_BASICDATA = "offers_basicdata";

        private const string CACHE_KEY_BRIEFDATA = "offers_briefdata";

        private const string CACHE_KEY_DETAILDATA = "offers_detaildata";

        /// <summary>
        /// Sent only by StoreBasicData, after the list has been written.
        /// </summary>
        public const string MESSAGE_BASICDATA_UPDATED = "offers_basicdata_updated";

        /// <summary>
        /// A null value means no list is loaded; FindOffer then finds nothing.
        /// </summary>
        private IList<DigitalSubjectOffersGroupedModel> _basicData;

        private static OffersStore _instance;

        private readonly ICampaignServicesClient _campaignServices = DependencyServiceHelper.CampaignServicesClient;

        private OffersStore()
        {
            MessagingCenter.Subscribe<Application>(this, "MEMBER_SIGNED_OUT", OnMemberSignedOut);
        }

        public static OffersStore Instance => _instance ?? (_instance = new OffersStore());

        /// <summary>
        /// Flattens every group, treating a null offers list as empty, and returns the first entry
        /// whose id pair matches. It returns null when no list is loaded or nothing matches. The
        /// returned object is the one held in the list, so later in-place updates show through it.
        /// </summary>
        private DigitalSubjectOfferModel FindOffer(long audienceOfferId, long subjectOfferInstance)
        {
            return _basicData?
                .SelectMany(x => x.offers ?? Array.Empty<DigitalSubjectOfferModel>())
                .FirstOrDefault(x => x.audienceOfferId == audienceOfferId && x.subjectOfferInstance == subjectOfferInstance);
        }

        public async Task<IList<DigitalSubjectOffersGroupedModel>> GetBasicData(bool forceRefresh = false)
        {
            var cacheKey = CreateCacheKey(CACHE_KEY_BASICDATA);
            bool shouldRefresh() => (forceRefresh && CanTryOnline()) || ShouldTryOnline(cacheKey);

            if (shouldRefresh())
            {
                try
                {
                    // A null reply becomes an empty list, and StoreBasicData caches and announces
                    // it. If the call throws, the previous list is kept.
                    _basicData = (await _campaignServices.GetDigitalSubjectOffersBasicAsync())?.ToList()
                        ?? new List<DigitalSubjectOffersGroupedModel>();

                    StoreBasicData();
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                }
            }

            // The cache is read only while no list is in memory, so an in-memory list that
            // UpdateBasicData has edited is not overwritten by an older cached copy.
            if (_basicData == null && _barrelContext.Exists(cacheKey))
            {
                _basicData = _barrelContext.TryGet<IList<DigitalSubjectOffersGroupedModel>>(cacheKey);
                // An entry that exists but reads back as null is dropped, and the call goes round
                // again with the same forceRefresh: online it fetches, offline it finds no entry.
                if (_basicData == null)
                {
                    _barrelContext.Empty(cacheKey);
                    return await GetBasicData(forceRefresh);
                }
            }
            // Callers never receive null. A fallback empty list is not stored in _basicData,
            // however, so it is not shared with later calls.
            return _basicData ?? new List<DigitalSubjectOffersGroupedModel>();
        }

        /// <summary>
        /// Writes the whole list with a fresh five-minute lifetime and notifies subscribers. Call
        /// it after every change to _basicData, since edits made by UpdateBasicData are otherwise
        /// held only in memory. Nothing is written while no list is loaded (after sign-out, or
        /// before the first GetBasicData), so a null never replaces the cached list.
        /// </summary>
        private void StoreBasicData()
        {
            if (_basicData == null)
            {
                return;
            }

            var cacheKey = CreateCacheKey(CACHE_KEY_BASICDATA);
            _barrelContext.Add(cacheKey, _basicData, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));

            MessagingCenter.Send(this, MESSAGE_BASICDATA_UPDATED);
        }

        /// <summary>
        /// Copies only the listed fields onto the matching list entry, in place, and leaves the
        /// cache alone. An offer that is not in the list is ignored. A null audienceOfferId or
        /// subjectOfferInstance throws InvalidOperationException through Value.
        /// </summary>
        private void UpdateBasicData(DigitalSubjectOfferModel updated)
        {
            if (updated == null)
            {
                throw new ArgumentNullException($"{nameof(updated)} cannot be null");
            }

            var stored = FindOffer(updated.audienceOfferId.Value, updated.subjectOfferInstance.Value);
                
            if (stored != null)
            {
                stored.offerCode = updated.offerCode;
                stored.partnerId = updated.partnerId;
                stored.categories = updated.categories;
                stored.isNew = updated.isNew;
                stored.isFavorite = updated.isFavorite;
                stored.showValidFrom = updated.showValidFrom;
                stored.showValidTo = updated.showValidTo;
            }
        }

        /// <summary>
        /// Reads only from memory and the cache, never from the network. Each id maps to its list
        /// entry plus its cached brief and detail, with null for anything absent. A null or empty
        /// input gives an empty dictionary. A duplicate id throws on Dictionary.Add. itemIds is
        /// enumerated several times, so a deferred sequence runs once per pass.
        /// </summary>
        public IDictionary<(long audienceOfferId, long subjectOfferInstance),
            (DigitalSubjectOfferModel model, DigitalOfferTemplateModel brief, DigitalOfferTemplateModel details)>
            GetCachedData(IEnumerable<(long audienceOfferId, long subjectOfferInstance)> itemIds)
        {
            var dictionary = new Dictionary<(long, long), (DigitalSubjectOfferModel, DigitalOfferTemplateModel, DigitalOfferTemplateModel)>();

            if (itemIds != null && itemIds.Count() > 0)
            {
                var briefs = new Dictionary<(long, long), DigitalOfferTemplateModel>();
                var details = new Dictionary<(long, long), DigitalOfferTemplateModel>();

                foreach (var itemId in itemIds)
                {
                    var audienceOfferId = itemId.audienceOfferId;
                    var subjectOfferInstance = itemId.subjectOfferInstance;

                    DigitalOfferTemplateModel brief = null;
                    var cacheKeyBrief = CreateCacheKey($"{CACHE_KEY_BRIEFDATA}-{audienceOfferId}-{subjectOfferInstance}");
                    if (_barrelContext.Exists(cacheKeyBrief))
                    {
                        brief = _barrelContext.TryGet<DigitalOfferTemplateModel>(cacheKeyBrief);
                    }
                    briefs.Add((audienceOfferId, subjectOfferInstance), brief);

                    DigitalOfferTemplateModel detail = null;
                    var cacheKeyDetail = CreateCacheKey($"{CACHE_KEY_DETAILDATA}-{audienceOfferId}-{subjectOfferInstance}");
                    if (_barrelContext.Exists(cacheKeyDetail))
                    {
                        detail = _barrelContext.TryGet<DigitalOfferTemplateModel>(cacheKeyDetail);
                    }
                    details.Add((audienceOfferId, subjectOfferInstance), detail);
                }

                // Tuple keys compare by value, so Item1 and Item2 address the same pair as the
                // named fields. Every id was added to briefs and details above, so these lookups
                // cannot miss.
                dictionary = itemIds.ToDictionary(x => x, x => (FindOffer(x.Item1, x.Item2), briefs[(x.audienceOfferId, x.subjectOfferInstance)],
                    details[(x.audienceOfferId, x.subjectOfferInstance)]));

            }

            return dictionary;
        }


        /// <summary>
        /// Looks up each id's brief in the cache and marks for refresh the ids whose brief key
        /// ShouldTryOnline flags. All marked ids then go to the service in one call, and only if
        /// CanTryOnline allows. A duplicate id throws on briefs.Add. The result is built lazily, so
        /// FindOffer runs when the caller enumerates it. For example, with ids (1,2) and (3,4), if
        /// only (3,4) is flagged, the request carries just (3,4), and (1,2) keeps its cached brief
        /// or null.
        /// </summary>
        public async Task<IEnumerable<(DigitalSubjectOfferModel model, DigitalOfferTemplateModel brief)>> GetBriefData
            (IEnumerable<(long audienceOfferId, long subjectOfferInstance)> itemIds)
        {
            if (itemIds == null || itemIds.Count() == 0)
            {
                throw new ArgumentException($"{nameof(itemIds)} cannot be null or empty");
            }

            var briefs = new Dictionary<(long, long), DigitalOfferTemplateModel>();

            var toRefresh = new List<(long audienceOfferId, long subjectOfferInstance)>();
            foreach (var itemId in itemIds)
            {
                var audienceOfferId = itemId.audienceOfferId;
                var subjectOfferInstance = itemId.subjectOfferInstance;

                DigitalOfferTemplateModel brief = null;
                var cacheKeyBrief = CreateCacheKey($"{CACHE_KEY_BRIEFDATA}-{audienceOfferId}-{subjectOfferInstance}");
                if (_barrelContext.Exists(cacheKeyBrief))
                {
                    brief = _barrelContext.TryGet<DigitalOfferTemplateModel>(cacheKeyBrief);
                }
                briefs.Add((audienceOfferId, subjectOfferInstance), brief);

                if (ShouldTryOnline(cacheKeyBrief))
                {
                    toRefresh.Add((audienceOfferId, subjectOfferInstance));
                }
            }

            if (toRefresh.Count > 0 && CanTryOnline())
            {
                try
                {
                    // The instance is widened to long? to match the service's parameter type.
                    var items = toRefresh.Select(x => (x.audienceOfferId, (long?)x.subjectOfferInstance));
                    var offers = await _campaignServices.GetDigitalSubjectOffersAsync(items);

                    // Each returned offer overwrites its brief, even with null. It also updates
                    // its list entry and recaches the brief. The list itself is written once,
                    // after the loop, rather than per offer.
                    foreach (var item in offers)
                    {
                        var cacheKeyBrief = CreateCacheKey($"{CACHE_KEY_BRIEFDATA}-{item.audienceOfferId.Value}-{item.subjectOfferInstance.Value}");
                        var itemId = (item.audienceOfferId.Value, item.subjectOfferInstance.Value);
                        var brief = item.offerMessageBrief;

                        // The indexer is used rather than Add, because the key already exists for
                        // every requested id.
                        briefs[itemId] = item.offerMessageBrief;
                        UpdateBasicData(item);
                        _barrelContext.Add(cacheKeyBrief, brief, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));
                    }

                    StoreBasicData();
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                }
            }

            // Briefs for offers returned under ids that were not requested stay in the dictionary
            // but are not returned, because only itemIds are projected.
            return itemIds.Select(x => (FindOffer(x.Item1, x.Item2), briefs[(x.audienceOfferId, x.subjectOfferInstance)]));
        }

        /// <summary>
        /// Requires the offer to be in the loaded list and throws ArgumentException otherwise.
        /// Whether to fetch is decided by the detail key alone. A fetch rewrites both the brief and
        /// the detail entries. The returned model is the list object, so fields copied by
        /// UpdateBasicData are already on it.
        /// </summary>
        public async Task<(DigitalSubjectOfferModel model, DigitalOfferTemplateModel brief, DigitalOfferTemplateModel details)>
             GetDetailedData(long audienceOfferId, long subjectOfferInstance)
        {
            var item = FindOffer(audienceOfferId, subjectOfferInstance);
            if (item == null)
            {
                throw new ArgumentException("Could not find offer");
            }

            DigitalOfferTemplateModel brief = null;
            var cacheKeyBrief= CreateCacheKey($"{CACHE_KEY_BRIEFDATA}-{audienceOfferId}-{subjectOfferInstance}");
            if (_barrelContext.Exists(cacheKeyBrief))
            {
                brief = _barrelContext.TryGet<DigitalOfferTemplateModel>(cacheKeyBrief);
            }

            DigitalOfferTemplateModel detail = null;
            var cacheKeyDetail = CreateCacheKey($"{CACHE_KEY_DETAILDATA}-{audienceOfferId}-{subjectOfferInstance}");
            if (_barrelContext.Exists(cacheKeyDetail))
            {
                detail = _barrelContext.TryGet<DigitalOfferTemplateModel>(cacheKeyDetail);
            }

            if (ShouldTryOnline(cacheKeyDetail))
            {
                try
                {
                    var offer = await _campaignServices.GetDigitalSubjectOfferAsync(audienceOfferId, subjectOfferInstance);
                    // If the fetch throws, the brief and detail read from the cache above are
                    // returned unchanged.
                    brief = offer.offerMessageBrief;
                    detail = offer.offerMessage;

                    _barrelContext.Add(cacheKeyBrief, brief, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));
                    _barrelContext.Add(cacheKeyDetail, detail, TimeSpan.FromMinutes(CACHE_DURATION_IN_MINUTES));

                    UpdateBasicData(offer);
                    StoreBasicData();
                }
                catch (Exception ex)
                {
                    await ExceptionHelper.TryHandleAsync(ex);
                }
            }
            return (item, brief, detail);
        }

        /// <summary>
        /// Checks the list first, so no service call is made for an unknown offer. Service
        /// exceptions are not caught here and reach the caller. The list entry is returned after
        /// the reply's fields are copied onto it, rather than the reply object.
        /// </summary>
        public async Task<DigitalSubjectOfferModel> SetFavorite(long audienceOfferId, long subjectOfferInstance, bool isFavorite)
        {
            var subjectOffer = FindOffer(audienceOfferId, subjectOfferInstance);
            if (subjectOffer == null)
            {
                throw new ArgumentException("Could not find offer");
            }

            var updated = await _campaignServices.SetDigitalSubjectOfferFavoriteAsync(audienceOfferId, subjectOfferInstance, isFavorite);
            UpdateBasicData(updated);
            StoreBasicData();
            return subjectOffer;
        }

        private void OnMemberSignedOut(Application sender)
        {
            // Only the in-memory list is dropped; the cached list and the per-offer entries stay.
            _basicData = null;
            OffersCollectionViewModel.ResetCollection();
        }

        /// <summary>
        /// Unlike sign-out, this also empties the cached list, so the next GetBasicData must fetch
        /// or return an empty list. Brief and detail entries are left as they are.
        /// </summary>
        public void ResetOffers()
        {
            var cacheKey = CreateCacheKey(CACHE_KEY_BASICDATA);
            _barrelContext.Empty(cacheKey);
            _basicData = null;
            OffersCollectionViewModel.ResetCollection();
        }
    }
}
