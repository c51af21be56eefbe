/*
 * Holds offer lists shared by all instances in static state. _itemsStore keeps every offer from
 * the last sync, _filteredItems keeps those passing FiltersConfig, and ContextItem names the
 * selected offer. Initialize loads codebooks every time, but fetches offer lists only when
 * unsynced or forced, then rebuilds the filtered list. Each instance fills its own Items from
 * _filteredItems, in order, through AppendMoreItems, merging in cached store data. ConfigureFilter
 * changes the filter and broadcasts OFFERS_FILTERED_ITEMS_SET, and per-item commands toggle
 * favorites and open a barcode popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	public sealed class OffersCollectionViewModel : BaseViewModel
	{
		/// <summary>
		/// Static methods have no this, so ConfigureFilter uses this instance as the
		/// MessagingCenter sender.
		/// </summary>
		private static readonly OffersCollectionViewModel _messagingInstance = new OffersCollectionViewModel();
		private static readonly List<OfferViewModel> _itemsStore = new List<OfferViewModel>();
		private static readonly List<OfferViewModel> _filteredItems = new List<OfferViewModel>();

		public ObservableCollection<OfferViewModel> Items { get; } = new ObservableCollection<OfferViewModel>();

		private readonly CodebookStore _codebookStore = CodebookStore.Instance;
		private readonly OffersStore _offersStore = OffersStore.Instance;

		private static DateTime? _lastSynced;
		/// <summary>
		/// A sync 299 seconds old still counts and one 300 seconds old does not. Null means never
		/// synced or cleared by ResetCollection.
		/// </summary>
		private static bool IsSynced =>
			_lastSynced != null && (DateTime.Now - _lastSynced.Value).TotalSeconds < 300;

		/// <summary>
		/// Filled by Initialize and passed to every UpdateData call, so Initialize has to run
		/// before items are appended or updated.
		/// </summary>
		private IDictionary<int, Models.PartnerCode> _partnerCodes;
		private IDictionary<int, Models.OfferStickerStyle> _stickerStyles;

		public static OffersFiltersConfigModel FiltersConfig { get; } = new OffersFiltersConfigModel { OfferTypeId = OfferTypesHelper.COUPON };

		public static (long audienceOfferId, long subjectOfferInstance)? ContextItem { get; set; }

		#region Constructor

		public OffersCollectionViewModel()
		{
			ToggleFavoriteCommand = new Command<OfferViewModel>(async x => await ExecuteToggleFavoriteCommand(x));
			BarcodeDetailCommand = new Command<OfferViewModel>(async x => await ExecuteBarcodeDetailCommand(x));
		}

		#endregion Constructor

		#region ToggleFavoriteCommand

		public Command ToggleFavoriteCommand { get; }

		private async Task ExecuteToggleFavoriteCommand(OfferViewModel item)
		{
			// IsBusy belongs to this instance, so it only blocks a second command on the same
			// collection.
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				// No internet, show dialog
				if (!ConnectivityHelper.HasInternetAccess)
				{
					await ConnectivityHelper.ShowNoInternetAccessWarning();
					// The finally block still runs on this return, so HideLoadingDialog is called
					// and IsBusy is reset.
					return;
				}

				if (item.IsFavorite)
				{
					AnalyticsHelper.TrySendEvent("coupons", "remove_favorites", "audience_offer_id={0}", new[] { item.AudienceOfferId.ToString() });
				}
				else
				{
					AnalyticsHelper.TrySendEvent("coupons", "add_favorites", "audience_offer_id={0}", new[] { item.AudienceOfferId.ToString() });
				}

				await NavigationHelper.ShowLoadingDialog(true);

				// The store returns the offer as it is after the change. The item is updated in
				// place with null brief and detail, and the message lets other views holding the
				// same offer react.
				var updatedItem = await _offersStore.SetFavorite(item.AudienceOfferId, item.SubjectOfferInstance, !item.IsFavorite);
				item.UpdateData(updatedItem, null, null, _partnerCodes, _stickerStyles, false);

				MessagingCenter.Send<OffersCollectionViewModel, OfferViewModel>(this, "OFFERS_FAVORITE_TOGGLED", item);
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				await NavigationHelper.HideLoadingDialog(true);

				IsBusy = false;
			}
		}

		#endregion ToggleFavoriteCommand

		#region BarcodeDetailCommand

		public Command BarcodeDetailCommand { get; }

		private async Task ExecuteBarcodeDetailCommand(OfferViewModel item)
		{
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				await NavigationHelper.GoToRoutePopupAsync("barcode_detail", new BarcodeViewModel
				{
					Title = $"{item.Detail.Title} {item.Detail.Subtitle}",
					Code = item.Code,
					BarcodeFormat = item.Detail.BarcodeFormat,
				}, null, null, true, AppNavigationPage.TransitionType.None);
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion BarcodeDetailCommand

		#region Initialization

		public async Task Initialize(bool forceRefresh = false)
		{
			// Codebooks load before the sync check, so a new instance gets them even while the
			// offer lists are still cached.
			_partnerCodes = await _codebookStore.GetPartnerCodes();
			_stickerStyles = await _codebookStore.GetStickerStyles();

			// When skipped, _itemsStore and _filteredItems keep their contents from the last sync.
			if (IsSynced && !forceRefresh)
			{
				return;
			}

			var lists = await _offersStore.GetBasicData(forceRefresh);

			// Cleared only after the fetch returns, so a failing GetBasicData leaves the previous
			// store intact.
			_itemsStore.Clear();

			foreach (var list in lists)
			{
				// Each list holds one offer type. Its id is stamped on every offer built from it,
				// and UpdateFilteredItems later compares that id with FiltersConfig.OfferTypeId.
				var offerTypeId = list.offerTypeGroupCategory.offerTypeGroupCategoryId.Value;

				_itemsStore.AddRange(
					(list.offers ?? Array.Empty<DigitalSubjectOfferModel>()).Select(x => new OfferViewModel(offerTypeId, x)));

				// Update the filter configuration
				if (FiltersConfig.OfferTypeId == offerTypeId)
				{
					// If one or more partners are set in the filter configuration
					if (FiltersConfig.PartnerIds.Count > 0)
					{
						// Make sure the remote data still has those partners
						var partnersData = (list.partners ?? Array.Empty<PartnerModel>())
							.Select(x => x.partnerId.Value)
							.ToDictionary(x => x, x => x);
						// Keys are copied with ToArray because entries are removed inside the
						// loop. For example, selected partners 4 and 7 with remote partners 4 and
						// 9 leave only 4 selected.
						foreach (var key in FiltersConfig.PartnerIds.Keys.ToArray())
						{
							if (partnersData.ContainsKey(key) == false)
							{
								FiltersConfig.PartnerIds.Remove(key);
							}
						}
					}

					// If one or more categories are set in the filter configuration
					if (FiltersConfig.CategoryIds.Count > 0)
					{
						// Make sure the remote data still has those categories
						var categoriesData = (list.categories ?? Array.Empty<CategoryModel>())
							.Select(x => x.categoryId.Value)
							.ToDictionary(x => x, x => x);
						foreach (var key in FiltersConfig.CategoryIds.Keys.ToArray())
						{
							if (categoriesData.ContainsKey(key) == false)
							{
								FiltersConfig.CategoryIds.Remove(key);
							}
						}
					}
				}
			}

			// Set only after the full rebuild, so an exception above leaves _lastSynced at its
			// previous value.
			_lastSynced = DateTime.Now;

			UpdateFilteredItems();
		}

		#endregion Initialization

		#region Filter

		public static void UpdateFilteredItems()
		{
			_filteredItems.Clear();

			// An offer type of 0 leaves the filtered list empty. Otherwise the conditions below
			// are combined with AND: an offer must match the type, one selected partner if any are
			// set, at least one selected category if any are set, and each selected other id.
			if (FiltersConfig.OfferTypeId != 0)
			{
				// Filter by offer type identifier
				var allowedItems = _itemsStore.AsQueryable().Where(x => FiltersConfig.OfferTypeId == x.OfferTypeId);

				// Filter by partner identifier
				if (FiltersConfig.PartnerIds.Count > 0)
				{
					allowedItems = allowedItems.Where(x => FiltersConfig.PartnerIds.ContainsKey(x.PartnerId));
				}

				// Filter by category identifier
				if (FiltersConfig.CategoryIds.Count > 0)
				{
					allowedItems = allowedItems.Where(x => x.CategoryIds.Any(id => FiltersConfig.CategoryIds.ContainsKey(id)));
				}

				// Filter by other categories
				if (FiltersConfig.OtherIds.ContainsKey(1)) // is new
				{
					allowedItems = allowedItems.Where(x => x.IsNew);
				}

				if (FiltersConfig.OtherIds.ContainsKey(2)) // favorites
				{
					allowedItems = allowedItems.Where(x => x.IsFavorite);
				}

				// AddRange runs the query once, here, reading FiltersConfig as it is now, so later
				// changes to the config need another call.
				_filteredItems.AddRange(allowedItems);
			}
		}

		public static void ConfigureFilter(int offerTypeId, IEnumerable<int> partnerIds = null, IEnumerable<int> categoryIds = null, IEnumerable<int> otherIds = null)
		{
			partnerIds ??= Array.Empty<int>();
			categoryIds ??= Array.Empty<int>();
			otherIds ??= Array.Empty<int>();

			var configurationChanged = false;
			// Each id set is compared as its sorted, comma-joined keys, so order doesn't matter:
			// stored partners {7,3} and input [3,7] both give "3,7". Checks stop at the first
			// difference, and an unchanged configuration returns without recomputing or
			// broadcasting.
			configurationChanged |= offerTypeId != FiltersConfig.OfferTypeId;
			if (configurationChanged == false)
			{
				var configIds = string.Join(",", FiltersConfig.PartnerIds.Keys.OrderBy(x => x).Select(x => x.ToString()));
				var inputIds = string.Join(",", partnerIds.OrderBy(x => x).Select(x => x.ToString()));
				configurationChanged |= configIds != inputIds;
			}
			if (configurationChanged == false)
			{
				var configIds = string.Join(",", FiltersConfig.CategoryIds.Keys.OrderBy(x => x).Select(x => x.ToString()));
				var inputIds = string.Join(",", categoryIds.OrderBy(x => x).Select(x => x.ToString()));
				configurationChanged |= configIds != inputIds;
			}
			if (configurationChanged == false)
			{
				var configIds = string.Join(",", FiltersConfig.OtherIds.Keys.OrderBy(x => x).Select(x => x.ToString()));
				var inputIds = string.Join(",", otherIds.OrderBy(x => x).Select(x => x.ToString()));
				configurationChanged |= configIds != inputIds;
			}
			if (configurationChanged == false)
			{
				return;
			}

			// Every set is replaced as a whole, and a null argument clears that set.
			FiltersConfig.OfferTypeId = offerTypeId;

			FiltersConfig.PartnerIds.Clear();
			foreach (var partnerId in partnerIds)
			{
				FiltersConfig.PartnerIds.Add(partnerId, partnerId);
			}

			FiltersConfig.CategoryIds.Clear();
			foreach (var categoryId in categoryIds)
			{
				FiltersConfig.CategoryIds.Add(categoryId, categoryId);
			}

			FiltersConfig.OtherIds.Clear();
			foreach (var otherId in otherIds)
			{
				FiltersConfig.OtherIds.Add(otherId, otherId);
			}

			UpdateFilteredItems();

			// Existing Items collections are not touched here and still hold offers chosen under
			// the old filter.
			MessagingCenter.Send<OffersCollectionViewModel>(_messagingInstance, "OFFERS_FILTERED_ITEMS_SET");
		}

		public static (int offerTypeId, IEnumerable<int> partnerIds, IEnumerable<int> categoryIds, IEnumerable<int> otherIds) GetFilterConfiguration()
		{
			// ToArray returns copies, so callers can't change the configuration through them.
			return (
				FiltersConfig.OfferTypeId,
				FiltersConfig.PartnerIds.Keys.ToArray(),
				FiltersConfig.CategoryIds.Keys.ToArray(),
				FiltersConfig.OtherIds.Keys.ToArray());
		}

		#endregion Filter

		#region Initialization

		public IEnumerable<OfferViewModel> AppendMoreItems(int count = int.MaxValue)
		{
			var items = GetItemsToAppend(count);
			// Cached data for the whole batch is looked up in one call. An offer missing from the
			// cache is still added, only without that update.
			if (items.Count() > 0)
			{
				var itemsData = _offersStore.GetCachedData(items.Select(x => (x.AudienceOfferId, x.SubjectOfferInstance)));
				foreach (var item in items)
				{
					// Update view model with store data
					if (itemsData.TryGetValue((item.AudienceOfferId, item.SubjectOfferInstance),
						out (DigitalSubjectOfferModel model, DigitalOfferTemplateModel brief, DigitalOfferTemplateModel detail) data))
					{
						item.UpdateData(data.model, data.brief, data.detail, _partnerCodes, _stickerStyles, true);
					}

					// Add to items source
					Items.Add(item);
				}
			}

			return items;
		}

		public IEnumerable<OfferViewModel> GetItemsToAppend(int count = int.MaxValue)
		{
			// Treats Items as a prefix of _filteredItems: with 10 filtered offers, 4 already in
			// Items and a count of 3, the offers at indices 4 to 6 are returned. ToArray snapshots
			// the batch so AppendMoreItems enumerates the same items each time.
			return _filteredItems.Skip(Items.Count).Take(count).ToArray();
		}

		#endregion Initialization

		public async Task UpdateBriefData(IEnumerable<OfferViewModel> items)
		{
			// Results are matched back to the batch by both ids. Items with no returned data stay
			// unchanged, and data returned for offers outside the batch is ignored.
			var freshData = await _offersStore.GetBriefData(items.Select(x => (x.AudienceOfferId, x.SubjectOfferInstance)));
			foreach (var itemData in freshData)
			{
				var item = items.FirstOrDefault(x =>
					x.AudienceOfferId == itemData.model.audienceOfferId && x.SubjectOfferInstance == itemData.model.subjectOfferInstance);
				if (item != null)
				{
					item.UpdateData(itemData.model, itemData.brief, null, _partnerCodes, _stickerStyles, false);
				}
			}
		}

		public async Task UpdateDetailData(OfferViewModel item)
		{
			var (offer, brief, detail) = await _offersStore.GetDetailedData(item.AudienceOfferId, item.SubjectOfferInstance);
			item.UpdateData(offer, brief, detail, _partnerCodes, _stickerStyles, false);
		}

		public OfferViewModel GetContextItem()
		{
			if (ContextItem != null)
			{
				// Only Items is searched, so the context offer isn't found until it has been
				// appended.
				return Items.FirstOrDefault(x =>
					x.AudienceOfferId == ContextItem.Value.audienceOfferId && x.SubjectOfferInstance == ContextItem.Value.subjectOfferInstance);
			}

			return null;
		}

		public static int GetContextItemIndex()
		{
			if (ContextItem != null)
			{
				var item = _filteredItems.FirstOrDefault(x =>
					x.AudienceOfferId == ContextItem.Value.audienceOfferId && x.SubjectOfferInstance == ContextItem.Value.subjectOfferInstance);

				if (item != null)
				{
					return _filteredItems.IndexOf(item);
				}
			}

			// The first offer also yields 0, so callers can't tell a miss from index 0.
			return 0;
		}

		public static (int position, int count, int offerType) GetItemPositionAndCount((long audienceOfferId, long subjectOfferInstance)? item = null)
		{
			if (item != null)
			{
				var viewModel = _filteredItems.FirstOrDefault(x =>
					x.AudienceOfferId == item.Value.audienceOfferId && x.SubjectOfferInstance == item.Value.subjectOfferInstance);

				if (viewModel != null)
				{
					// The position is 1-based: the third of 12 filtered offers gives (3, 12, its
					// type). Position 0 means no item was given or it isn't in the filtered list,
					// and the type then comes from FiltersConfig.
					return (_filteredItems.IndexOf(viewModel) + 1, _filteredItems.Count, viewModel.OfferTypeId);
				}
			}

			return (0, _filteredItems.Count, FiltersConfig.OfferTypeId);
		}

		public static IEnumerable<OfferViewModel> GetFavorites()
		{
			// Reads the whole store and ignores the current filter. The query is deferred, so it
			// reflects the store at the time it is enumerated.
			return _itemsStore?.Where(x => x.OfferTypeId == OfferTypesHelper.COUPON && x.IsFavorite);
		}

		public static OfferViewModel GetItemsStoreViewModel(long audienceOfferId, long subjectOfferInstance)
		{
			return _itemsStore.FirstOrDefault(x => x.AudienceOfferId == audienceOfferId && x.SubjectOfferInstance == subjectOfferInstance);
		}

		public static void ResetCollection()
		{
			// Clearing _lastSynced makes the next Initialize fetch again. FiltersConfig and
			// ContextItem keep their values.
			_itemsStore.Clear();
			_filteredItems.Clear();
			_lastSynced = null;
		}
	}
}
