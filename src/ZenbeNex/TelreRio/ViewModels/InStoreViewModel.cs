/*
 * Holds the in-store item list: the member card at index 0, followed by the favorite offers
 * returned by OffersCollectionViewModel.GetFavorites after OffersCollection is initialized. Each
 * collection change, each handled current-item change and the initial load broadcast
 * IN_STORE_CURRENT_ITEM_SET, so the page model can update its title. When an offer becomes
 * current, its detail is loaded if it is not yet synced. When an offer stops being a favorite, it
 * is removed from Items after the current item has been moved off it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class InStoreViewModel : BaseViewModel
    {
        public InStoreViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            CurrentItemChangedCommand = new Command(async () => await ExecuteCurrentItemChangedCommand());

            CouponsNavigateCommand = new Command(async () => await ExecuteCouponsNavigateCommand());

            // Subscribed before the initial load, so the Clear and each Add during that load also
            // send IN_STORE_CURRENT_ITEM_SET.
            Items.CollectionChanged += Items_CollectionChanged;

            MessagingCenter.Subscribe<OffersCollectionViewModel, OfferViewModel>(this, "OFFERS_FAVORITE_TOGGLED", OnOfferFavoriteToggled);

            // Runs after the subscriptions and is not awaited by the constructor.
            InitializeCommand.Execute(null);
        }

        public OffersCollectionViewModel OffersCollection { get; } = new OffersCollectionViewModel();
        public ObservableCollection<BaseViewModel> Items { get; } = new ObservableCollection<BaseViewModel>();

        #region Properties

        BaseViewModel _currentItem;
        public BaseViewModel CurrentItem
        {
            get { return _currentItem; }
            set { SetProperty(ref _currentItem, value); }
        }

        bool _isRefreshing = false;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        /// <summary>
        /// Relies on the member card sitting at index 0, so the first offer has ordinal 1; the
        /// result is -1 when CurrentItem is null or not in Items.
        /// </summary>
        public int CouponOrdinal
        {
            get { return Items.IndexOf(CurrentItem); }
        }
        /// <summary>
        /// Excludes the member card; for example, the card plus three offers gives 3.
        /// </summary>
        public int CouponsCount
        {
            get { return Items.Count - 1; }
        }

        #endregion

        #region Commands

        public Command InitializeCommand { get; }
        async Task ExecuteInitializeCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Rebuilds from scratch each time, adding the card first so it stays at index 0.
                Items.Clear();

                Items.Add(new MemberCardViewModel());
                MessagingCenter.Send(this, "IN_STORE_CURRENT_ITEM_SET");
                // Favorites are read only after the offers collection is initialized; if
                // initialization throws, Items holds just the card.
                await OffersCollection.Initialize(false);

                var favoriteOffers = OffersCollectionViewModel.GetFavorites();
                foreach (var item in favoriteOffers)
                {
                    Items.Add(item);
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

        public Command CurrentItemChangedCommand { get; }
        async Task ExecuteCurrentItemChangedCommand()
        {
            // While busy, the change is ignored entirely, including the message at the end.
            if (IsBusy)
            {
                return;
            }

            // Detail is loaded only for an offer whose detail is not yet synced, and IsBusy is
            // held only for that load.
            if (CurrentItem is OfferViewModel currentOfferItem)
            {
                if (!currentOfferItem.Detail.IsSynced)
                {
                    IsBusy = true;
                    try
                    {
                        currentOfferItem.IsLoadingDetail = true;

                        await OffersCollection.UpdateDetailData(currentOfferItem);
                        // If the detail is still unsynced after the update, a toast appears only
                        // when there is no internet access; otherwise nothing is reported.
                        if (!currentOfferItem.Detail.IsSynced)
                        {
                            if (!ConnectivityHelper.HasInternetAccess)
                            {
                                await NavigationHelper.ShowToastDialog("Provjerite internetsku vezu");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await ExceptionHelper.TryHandleAsync(ex);
                    }
                    finally
                    {
                        // Reset in finally, so both flags clear even when the detail update
                        // throws.
                        currentOfferItem.IsLoadingDetail = false;
                        IsBusy = false;
                    }
                }
            }
            // Sent for every handled change, whether or not detail was loaded.
            MessagingCenter.Send(this, "IN_STORE_CURRENT_ITEM_SET");
        }

        #endregion

        #region Commands

        public Command CouponsNavigateCommand { get; set; }
        async Task ExecuteCouponsNavigateCommand()
        {
            if (IsBusy)
            {
                return;
            }
            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;
            try
            {
                await NavigationHelper.GoToRouteAsync("offers", OfferTypesHelper.COUPON);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Reacts only to an offer that is no longer a favorite and is present in Items; a newly
        /// favorited offer is not added here.
        /// </summary>
        async void OnOfferFavoriteToggled(OffersCollectionViewModel sender, OfferViewModel item)
        {
            if (item == null)
            {
                return;
            }

            if (Items.Count == 0)
            {
                return;
            }

            if (!item.IsFavorite)
            {
                if (Items.Contains(item))
                {
                    try
                    {
                        // Makes the previous entry current. For example, removing the offer at
                        // index 3 makes Items[2] current, and an offer at index 1 falls back to
                        // the member card at 0.
                        var ordinal = Math.Max(0, Items.IndexOf(item) - 1);
                        CurrentItem = Items[ordinal];

                        // The removal waits 100 ms after the current item changed, so the offer
                        // leaves Items only after it is no longer current.
                        await Task.Delay(100);

                        Items.Remove(item);
                    }
                    catch (Exception ex)
                    {
                        // Errors here are only logged.
                        ExceptionHelper.Log(ex);
                    }
                }
            }
        }
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MessagingCenter.Send(this, "IN_STORE_CURRENT_ITEM_SET");
        }

        #endregion

        #region IDispose implementations

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Items.CollectionChanged -= Items_CollectionChanged;

                MessagingCenter.Unsubscribe<OffersCollectionViewModel, OfferViewModel>(this, "OFFERS_FAVORITE_TOGGLED");
            }
        }

        #endregion
    }
}
