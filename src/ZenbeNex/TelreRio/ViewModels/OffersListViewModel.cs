/*
 * Drives the paged offers list. It loads offers into an OffersCollectionViewModel and shows them
 * in pages of ten as the user scrolls toward the end. Initialisation, pull-to-refresh and any
 * filter change all end in OnFilteredItemsSet. That method clears the shown items, loads the first
 * page and sends a message so the page model can update its title. Each page appended is checked
 * for briefs that are not yet synced, and those are sent to be fetched in the background. Commands
 * share the IsBusy flag, and only the first-page load inside OnFilteredItemsSet bypasses it.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class OffersListViewModel : BaseViewModel
    {
        private const int ITEM_TRESHOLD = 5;
        private const int ITEMS_PAGE_SIZE = 10;


        private bool _isRefreshing;


        public OffersCollectionViewModel OffersCollection { get; } = new OffersCollectionViewModel();

        private int _itemTreshold = ITEM_TRESHOLD;
        /// <summary>
        /// The remaining-items count that triggers the next page load. It is set to -1 once a page
        /// request returns nothing and goes back to 5 on each reload.
        /// </summary>
        public int ItemTreshold { get => _itemTreshold; set => SetProperty(ref _itemTreshold, value); }

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }


        public OffersListViewModel()
        {
            InitializeCommand = new Command(async (x) => await ExecuteInitializeCommand());
            DetailsNavigateCommand = new Command<OfferViewModel>(async (x) => await ExecuteDetailsNavigateCommand(x));
            ItemTresholdReachedCommand = new Command(async () => await ExecuteItemTresholdReachedCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            UpdateItemsCommand = new Command<IEnumerable<OfferViewModel>>(async (items) => await ExecuteUpdateItemsCommand(items));

            // The list reloads whenever the collection announces a new filtered set.
            MessagingCenter.Subscribe<OffersCollectionViewModel>(this, "OFFERS_FILTERED_ITEMS_SET", OnFilteredItemsSet);

            InitializeCommand.Execute(null);
        }


        #region Commands

        public Command InitializeCommand { get; set; }
        private async Task ExecuteInitializeCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await OffersCollection.Initialize();

                // The collection is already loaded, so a reload is simulated here to show the
                // first page and notify the page model.
                OnFilteredItemsSet(null);
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command RefreshCommand { get; set; }
        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;

            try
            {
                // Passing true to Initialize is the only difference from the first load.
                // IsRefreshing lets the pull-to-refresh indicator reflect the call.
                await OffersCollection.Initialize(true);

                OnFilteredItemsSet(null);
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        public Command ItemTresholdReachedCommand { get; set; }
        private async Task ExecuteItemTresholdReachedCommand(bool ignoreBusyFlag = false)
        {
            // ignoreBusyFlag is needed because OnFilteredItemsSet runs while initialise or refresh
            // still holds IsBusy. Without it the first page would never load.
            if (IsBusy && !ignoreBusyFlag)
                return;

            IsBusy = true;

            try
            {
                var appendedItems = OffersCollection.AppendMoreItems(ITEMS_PAGE_SIZE);

                // An empty page means the end of the filtered items. For example, 23 items load as
                // 10, 10, 3 and then 0, and that empty fourth page sets the threshold to -1.
                if (appendedItems.Count() == 0)
                {
                    ItemTreshold = -1;
                }

                // Sync briefs
                var briefsOutOfSync = appendedItems.Where(x => x.Brief.IsSynced == false);
                if (briefsOutOfSync.Count() > 0)
                {
                    // Execute starts the brief update without awaiting it, so scrolling is not
                    // held up by the network. That update is not guarded by IsBusy.
                    UpdateItemsCommand.Execute(briefsOutOfSync);
                }
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private Command UpdateItemsCommand { get; set; }
        private async Task ExecuteUpdateItemsCommand(IEnumerable<OfferViewModel> items)
        {
            try
            {
                await OffersCollection.UpdateBriefData(items);

                // The offline toast is shown only when some briefs are still unsynced after the
                // update and there is no internet access. A null Brief counts as unsynced.
                if (items.Any(x => (x.Brief?.IsSynced ?? false) == false) && ConnectivityHelper.HasInternetAccess == false)
                {
                    await NavigationHelper.ShowToastDialog("Provjerite internetsku vezu", StatusStates.Default, 2000, true);
                }
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
        }

        public Command DetailsNavigateCommand { get; set; }
        private async Task ExecuteDetailsNavigateCommand(OfferViewModel item)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The details route receives the pair of audience offer id and offer instance.
                await NavigationHelper.GoToRouteAsync("offers_carousel", (item.AudienceOfferId, item.SubjectOfferInstance));
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion


        #region Private methods

        private async void OnFilteredItemsSet(OffersCollectionViewModel sender)
        {
            // The threshold is reset and the old items are dropped before the first page of the
            // new set is appended.
            ItemTreshold = ITEM_TRESHOLD;
            OffersCollection.Items.Clear();
            // This is awaited so that the message below is sent only after the first page is in
            // place and the count the page model reads is current.
            await ExecuteItemTresholdReachedCommand(true);

            // This sends the same message name with this type as sender. OffersListPageModel
            // listens for that sender, not the collection's.
            MessagingCenter.Send(this, "OFFERS_FILTERED_ITEMS_SET");
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // This unsubscribes from the collection's message only when disposing is true.
                MessagingCenter.Unsubscribe<OffersCollectionViewModel>(this, "OFFERS_FILTERED_ITEMS_SET");
            }
        }
    }
}
