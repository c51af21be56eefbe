/*
 * Page-level model for the in-store screen. It keeps Title in step with the item currently shown
 * by InStoreViewModel, which broadcasts IN_STORE_CURRENT_ITEM_SET. It also provides a command that
 * opens the coupon offers route. Dispose removes the subscription.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class InStorePageModel : BaseViewModel
    {
        public InStorePageModel()
        {
            CouponsNavigateCommand = new Command(async () => await ExecuteCouponsNavigateCommand());

            MessagingCenter.Subscribe<InStoreViewModel>(this, "IN_STORE_CURRENT_ITEM_SET", OnCurrentItemChanged);
        }

        #region Commands

        public Command CouponsNavigateCommand { get; set; }
        async Task ExecuteCouponsNavigateCommand()
        {
            if (IsBusy)
            {
                return;
            }
            // Skipped while busy or while an earlier navigation is still in progress, so repeated
            // taps start only one navigation.
            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;
            try
            {
                // The coupon offer type id is passed to the offers route as given.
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
        /// Reads the sender's current item. The member card gets a fixed title, and an offer gets
        /// its position: for example, Items [card, offer A, offer B] with offer B current gives
        /// Kupon (2/2). Any other item, or null, leaves Title unchanged.
        /// </summary>
        void OnCurrentItemChanged(InStoreViewModel sender)
        {
            switch (sender.CurrentItem)
            {
                case MemberCardViewModel _:
                    Title = "Moja kartica";
                    break;
                case OfferViewModel offer:
                    Title = $"Kupon ({sender.CouponOrdinal}/{sender.CouponsCount})";
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region IDispose implementations

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                MessagingCenter.Unsubscribe<InStoreViewModel>(this, "IN_STORE_CURRENT_ITEM_SET");
            }
        }

        #endregion

    }
}
