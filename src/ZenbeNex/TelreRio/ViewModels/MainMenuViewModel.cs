/*
 * Builds the main menu from MenuItemsStore and keeps badge counts on it. Offer-type entries show
 * how many of their offers are new, and the family entry shows the number of incoming member
 * requests. A virtual store item is expanded into the items returned for its route name; other
 * items map one to one. Offer and member-request messages refresh only the badges, while a
 * codebook message rebuilds the whole menu and recomputes both badges. Dispose removes the three
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class MainMenuViewModel : BaseViewModel
    {
        readonly MenuItemsStore _menuItemsStore = MenuItemsStore.Instance;
        readonly OffersStore _offersStore = OffersStore.Instance;
        readonly MembersStore _membersStore = MembersStore.Instance;

        public ObservableCollection<MenuItemViewModel> Items { get; } = new ObservableCollection<MenuItemViewModel>();

        public MainMenuViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            ItemNavigateCommand = new Command<MenuItemViewModel>(async (x) => await ExecuteItemNavigateCommand(x));

            // The first build starts before the subscriptions are made and is not awaited.
            InitializeCommand.Execute(null);

            MessagingCenter.Subscribe<OffersStore>(this, "offers_basicdata_updated", OnOffersBasicDataUpdated);
            MessagingCenter.Subscribe<MembersStore>(this, "MESSAGE_MEMBER_REQUESTS_UPDATED", OnMemberRequestsUpdated);
            MessagingCenter.Subscribe<CodebookStore>(this, "MESSAGE_CODEBOOK_UPDATED", OnCodebookUpdated);
        }

        #region Commands

        public Command InitializeCommand { get; set; }
        /// <summary>
        /// The new list is built completely before Items is touched, so if a store call throws,
        /// Items keeps its previous entries.
        /// </summary>
        async Task ExecuteInitializeCommand()
        {
            try
            {
                var items = _menuItemsStore.GetItems();
                var itemViewModels = new List<MenuItemViewModel>();
                foreach (var item in items)
                {
                    // A virtual item is not shown itself; it is replaced by whatever entries
                    // GetVirtualItems returns for its RouteName, possibly none.
                    if (item.ItemType == Models.MenuItemType.Virtual)
                    {
                        var virtualItems = await _menuItemsStore.GetVirtualItems(item.RouteName);
                        foreach (var virtualItem in virtualItems)
                        {
                            itemViewModels.Add(new MenuItemViewModel(virtualItem));
                        }
                    }
                    else
                    {
                        itemViewModels.Add(new MenuItemViewModel(item));
                    }
                }

                // Cleared and then refilled one item at a time, so bound views see a reset
                // followed by individual adds.
                Items.Clear();
                foreach (var item in itemViewModels)
                {
                    Items.Add(item);
                }
                // Badges are set only after Items holds the new entries, because both updates look
                // up their targets in Items.
                await UpdateOfferItems();
                await UpdateFamilyItem();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        public Command ItemNavigateCommand { get; set; }
        async Task ExecuteItemNavigateCommand(MenuItemViewModel item)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                // Routable items navigate with their route name and parameter. Executable items
                // run their own command, which is not awaited, so IsBusy is released right after
                // it starts. Other types do nothing.
                switch (item.ItemType)
                {
                    case Models.MenuItemType.Routable:
                        await NavigationHelper.GoToRouteAsync(item.RouteName, item.RouteParameter);
                        break;
                    case Models.MenuItemType.Executable:
                        item.ExecuteCommand.Execute(null);
                        break;
                    default:
                        break;
                }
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

        #endregion

        #region Helper methods

        async Task UpdateOfferItems()
        {
            try
            {
                // For each offer type group, the target is the first menu entry whose route is
                // offers and whose parameter parses to the group's category id; groups without
                // such an entry are skipped.
                var basicData = await _offersStore.GetBasicData(false);
                foreach (var dataItem in basicData)
                {
                    // A missing category becomes id 0, which then matches only an offers item
                    // whose route parameter is 0.
                    var offerTypeId = (dataItem.offerTypeGroupCategory?.offerTypeGroupCategoryId).GetValueOrDefault();
                    var offerTypeItem = Items.FirstOrDefault(x =>
                    {
                        if (x.RouteName == "offers")
                        {
                            // The codebook's items carry the offer type as text, e.g. "1".
                            if (int.TryParse(x.RouteParameter?.ToString(), out var routeOfferTypeId))
                            {
                                return routeOfferTypeId == offerTypeId;
                            }
                        }
                        return false;
                    });
                    if (offerTypeItem != null)
                    {
                        // Counts offers whose isNew is true, with null treated as false, and a
                        // null offers list counts as 0. For example, three new offers give badge
                        // 3, while none leave the badge empty.
                        var newOffersCount = dataItem.offers?.Where(x => x.isNew.GetValueOrDefault()).Count();
                        newOffersCount = newOffersCount.GetValueOrDefault();
                        var count = newOffersCount.Value;
                        offerTypeItem.BadgeText = count > 0 ? count.ToString() : string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        async Task UpdateFamilyItem()
        {
            try
            {
                // Only the first item routed to family gets a badge; without such an item, the
                // requests are not fetched.
                var familyItem = Items.FirstOrDefault(x => x.RouteName == "family");
                if (familyItem != null)
                {
                    var incomingRequests = await _membersStore.GetMemberIncommingRequests();
                    var count = incomingRequests.Count();
                    // For example, two incoming requests show 2, and zero clears the badge.
                    familyItem.BadgeText = count > 0 ? count.ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }


        #endregion

        #region Messages

        /// <summary>
        /// The handlers are async void because MessagingCenter callbacks return void; each awaited
        /// method catches its own errors.
        /// </summary>
        async void OnOffersBasicDataUpdated(OffersStore sender)
        {
            await UpdateOfferItems();
        }

        async void OnMemberRequestsUpdated(MembersStore sender)
        {
            await UpdateFamilyItem();
        }

        /// <summary>
        /// A codebook message rebuilds the menu from the store, and the rebuild also recomputes
        /// both badges.
        /// </summary>
        async void OnCodebookUpdated(CodebookStore sender)
        {
            await ExecuteInitializeCommand();
        }
        #endregion

        #region IDispose implementations

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                MessagingCenter.Unsubscribe<OffersStore>(this, "offers_basicdata_updated");
                MessagingCenter.Unsubscribe<MembersStore>(this, "MESSAGE_MEMBER_REQUESTS_UPDATED");
                MessagingCenter.Unsubscribe<CodebookStore>(this, "MESSAGE_CODEBOOK_UPDATED");
            }
        }

        #endregion
    }
}
