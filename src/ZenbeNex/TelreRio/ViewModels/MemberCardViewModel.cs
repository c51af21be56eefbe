/*
 * Exposes the signed-in member's card name and code, read from AuthenticationContext on every
 * access, and opens a barcode popup for the card code. Because these values are not stored here, a
 * MEMBER_DATA_UPDATED message only raises property-changed notifications so bindings read them
 * again. Dispose removes that subscription.
 */
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class MemberCardViewModel : BaseViewModel
    {
        public MemberCardViewModel()
        {
            BarcodeDetailCommand = new Command(async () => await ExecuteBarcodeDetailCommand());

            MessagingCenter.Subscribe<Application>(this, "MEMBER_DATA_UPDATED", OnMemberDataUpdated);
        }

        /// <summary>
        /// With no current member, the interpolation yields a single space and CardCode is null.
        /// </summary>
        public string CardName => $"{AuthenticationContext.CurrentMember?.FirstName} {AuthenticationContext.CurrentMember?.LastName}";
        public string CardCode => AuthenticationContext.CurrentMember?.CardCode;
        public string CardCodeFormatted => MemberHelper.FormatCardCode(CardCode);

        #region Commands

        public Command BarcodeDetailCommand { get; }
        async Task ExecuteBarcodeDetailCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                // The popup receives the raw code to encode as CODE_128, plus the formatted code
                // for display.
                var pageViewModel = new BarcodeViewModel() {
                    Title = "Moja kartica",
                    Code = CardCode,
                    DisplayCode = CardCodeFormatted,
                    BarcodeFormat = ZXing.BarcodeFormat.CODE_128
                };

                await NavigationHelper.GoToRoutePopupAsync(
                    "barcode_detail",
                    pageViewModel);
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

        #region Messages

        /// <summary>
        /// Each computed property needs its own notification, because none is raised automatically
        /// when AuthenticationContext changes.
        /// </summary>
        void OnMemberDataUpdated(Application sender)
        {
            OnPropertyChanged(nameof(CardName));
            OnPropertyChanged(nameof(CardCode));
            OnPropertyChanged(nameof(CardCodeFormatted));
        }

        #endregion

        #region IDispose implementations

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                MessagingCenter.Unsubscribe<Application>(this, "MEMBER_DATA_UPDATED");
            }
        }

        #endregion
    }
}
