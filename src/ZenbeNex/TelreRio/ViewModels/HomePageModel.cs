/*
 * Exposes whether the current member has a card restriction to warn about, and shows a dialog
 * explaining it. The constructor subscribes to the MEMBER_DATA_UPDATED message so that
 * HasAlertMessage is re-raised when member data changes, and Dispose removes that subscription.
 */
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;
using System;
using ZenbeNex.TelreRio.Models;
using Plugin.FirebasePushNotification.Abstractions;
using MiriRo.ServiceClients.Models;
using Plugin.FirebasePushNotification;
namespace ZenbeNex.TelreRio.ViewModels
{
    public class HomePageModel : BaseViewModel
    {
        const string CAN_COLLECT_CANNOT_REDEEM_MESSAGE = "S obzirom da ste prijavili gubitak svoje MelnoVo kartice, iskorištavanje BONUS eura trenutno nije moguće. Ukoliko koristite MiriRo mobilnu aplikaciju ili MiriRo privjeske i dalje možete sakupljati BONUS eure tim kanalima.<br/><br/>Za više informacija nazovite službu za korisnike na <a href=\"tel:000 555 0100\">000 555 0100</a>.";

        const string CANNOT_COLLECT_CANNOT_REDEEM_MESSAGE = "Kartica je blokirana za daljnje sakupljanje i iskorištavanja BONUS eura.<br/><br/>Za više informacija nazovite službu za korisnike na <a href=\"tel:000 555 0100\">000 555 0100.</a>";

        public HomePageModel ()
        {
            ShowAlertMessageCommand = new Command (async () => await ExecuteShowAlertMessageCommand ());

            MessagingCenter.Subscribe<Application>(this, "MEMBER_DATA_UPDATED", OnMemberDataUpdated);
        }

        public Command ShowAlertMessageCommand { get; }

        /// <summary>
        /// IsBusy blocks a second dialog while one is open. The first message is chosen when the
        /// member can collect but not redeem, and the second in every other case.
        /// </summary>
        async Task ExecuteShowAlertMessageCommand ()
        {
            if (IsBusy) {
                return;
            }

            IsBusy = true;

            try {
                await NavigationHelper.ShowSimpleDialog(
                    (AuthenticationContext.CurrentMember.CanCollect && !AuthenticationContext.CurrentMember.CanRedeem) ? CAN_COLLECT_CANNOT_REDEEM_MESSAGE : CANNOT_COLLECT_CANNOT_REDEEM_MESSAGE,
                    StatusStates.Default,
                    true);
            }
            finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Both branches require CanRedeem to be false, so the flag is true exactly when the member
        /// cannot redeem, whatever CanCollect is.
        /// </summary>
        public bool HasAlertMessage => (AuthenticationContext.CurrentMember.CanCollect && !AuthenticationContext.CurrentMember.CanRedeem) ||
                                       (!AuthenticationContext.CurrentMember.CanCollect && !AuthenticationContext.CurrentMember.CanRedeem);

        /// <summary>
        /// HasAlertMessage is computed from AuthenticationContext, so it must be raised manually
        /// when member data changes.
        /// </summary>
        void OnMemberDataUpdated(Xamarin.Forms.Application sender)
        {
            OnPropertyChanged(nameof(HasAlertMessage));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                MessagingCenter.Unsubscribe<Application>(this, "MEMBER_DATA_UPDATED");
            }
        }
    }
}
