/*
 * Page model for the offers list screen. It sets the list title from the current filter and
 * reports analytics when the shown offer type changes. The constructor stores a filter with only
 * the offer type set, then subscribes to the message OffersListViewModel sends after it reloads
 * its items. Each message updates the title with the new item count. Dispose removes the
 * subscription.
 */
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class OffersListPageModel : BaseViewModel
    {
        private int _offerTypeId;


        public OffersListPageModel(int offerTypeId)
        {
            // Null partner, category and other ids mean the list opens with no extra filtering for
            // the given type.
            OffersCollectionViewModel.ConfigureFilter(offerTypeId, null, null, null);

            UpdateTitle();

            FiltersNavigateCommand = new Command(async () => await ExecuteFiltersNavigateCommand());

            // The title is refreshed after each reload, because the item count and offer type are
            // known only then.
            MessagingCenter.Subscribe<OffersListViewModel>(this, "OFFERS_FILTERED_ITEMS_SET", OnFilteredItemsSet);
        }


        #region Commands

        public Command FiltersNavigateCommand { get; set; }
        private async Task ExecuteFiltersNavigateCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await NavigationHelper.GoToRoutePopupAsync("offers_filters");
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

        private void OnFilteredItemsSet(OffersListViewModel sender)
        {
            UpdateTitle();

            // The offer type is read from the collection and not from the constructor argument,
            // since the filter popup can switch it.
            var (_, _, offerTypeId) = OffersCollectionViewModel.GetItemPositionAndCount();

            // _offerTypeId starts at 0, so the first message after construction sends an event
            // unless the current type id is 0. Reloads that keep the same type send nothing.
            if (_offerTypeId != offerTypeId)
            {
                _offerTypeId = offerTypeId;

                switch (_offerTypeId)
                {
                    case OfferTypesHelper.COUPON:
                        AnalyticsHelper.TrySendEvent("coupons", "open_page");
                        break;
                    case OfferTypesHelper.OFFER:
                        AnalyticsHelper.TrySendEvent("offers", "open_page");
                        break;
                    case OfferTypesHelper.NEWS:
                        AnalyticsHelper.TrySendEvent("news", "open_page");
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateTitle()
        {
            var (_, itemCount, offerTypeId) = OffersCollectionViewModel.GetItemPositionAndCount();

            // For a type id not listed here, Title keeps its previous value.
            switch (offerTypeId)
            {
                case OfferTypesHelper.COUPON:
                    Title = $"Kuponi ({itemCount})";
                    break;
                case OfferTypesHelper.OFFER:
                    Title = $"Ponude ({itemCount})";
                    break;
                case OfferTypesHelper.NEWS:
                    Title = $"Novosti ({itemCount})";
                    break;
            }
        }

        #endregion


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // This unsubscribes only when disposing is true. Without it, the message would
                // keep calling into a disposed page model.
                MessagingCenter.Unsubscribe<OffersListViewModel>(this, "OFFERS_FILTERED_ITEMS_SET");
            }
        }
    }
}
