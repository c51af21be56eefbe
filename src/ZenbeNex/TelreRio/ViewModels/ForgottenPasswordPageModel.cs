/*
 * Backs the form for setting a new password after proving identity with a card code, first and
 * last name and date of birth. Each input is a ValidatableObject with its own rule, and
 * Validate(propertyName) lets the view check one field at a time. Submitting validates every
 * field, records the first failing one in FirstErrorUniqueId, calls ChangePassword, acquires the
 * pass and goes to the member root. The card code is prefilled from the latest sign-in history
 * entry and can be replaced by a scan or by a choice in the history popup, which arrives by
 * message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Views;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ForgottenPasswordPageModel : BaseViewModel, IValidatableViewModel
    {
        private String _firstErrorUniqueId;

        public ValidatableObject<String> CardCode { get; } = new ValidatableObject<String>(x => ValidationHelper.ValidateCardCode(x, required: true));
        public ValidatableObject<String> FirstName { get; } = new ValidatableObject<String>(x => ValidationHelper.ValidateAsRequired(x, "Upišite ime"));
        public ValidatableObject<String> LastName { get; } = new ValidatableObject<String>(x => ValidationHelper.ValidateAsRequired(x, "Upišite prezime"));
        public ValidatableObject<DateTime?> DateOfBirth { get; } = new ValidatableObject<DateTime?>(x => ValidationHelper.ValidateAsRequired(x, "Upišite datum rođenja"));
        public ValidatableObject<String> Password { get; } = new ValidatableObject<String>(x => ValidationHelper.ValidatePassword(x, required: true));

        public ForgottenPasswordPageModel()
        {
            SignInCommand = new Command(async () => await ExecuteSignInCommand());
            ScanCommand = new Command(async () => await ExecuteScanCommand());
            HistoryCommand = new Command(async () => await this.ExecuteHistoryCommand());

            // Takes the first history entry; with no history the code stays null and the history
            // button stays hidden for the page's lifetime.
            this.CardCode.Value = AuthenticationContext.GetSignInHistory()?.FirstOrDefault()?.CardCode;

            this.ShowHistoryCommand = !String.IsNullOrEmpty(CardCode.Value);

            // Created here rather than in a field initializer because its rule reads Password
            // through this. It compares against Password as it is at validation time, so a later
            // password change counts only after this field is validated again.
            ConfirmPassword = new ValidatableObject<String>(x => x != this.Password.Value ? "Ponovljena lozinka se razlikuje" : null);

            MessagingCenter.Subscribe<SignInHistoryViewModel>(this, "SIGN_IN_HISTORY_ITEM_SELECTED", OnSignInHistoryItemSelected);

            AnalyticsHelper.TrySendEvent("reset_password", "open_page");
        }

        #region ValidatableProperties

        public ValidatableObject<String> ConfirmPassword { get; }

        /// <summary>
        /// Name of the first field that failed in the last full validation, or null; reset to null
        /// at the start of each pass.
        /// </summary>
        public String FirstErrorUniqueId
        {
            get { return this._firstErrorUniqueId; }
            set { this.SetProperty(ref this._firstErrorUniqueId, value); }
        }

        #endregion

        public Boolean ShowHistoryCommand { get; }

        #region SignInCommand

        public Command SignInCommand { get; }

        private async Task ExecuteSignInCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                // Returns before the loading dialog, so invalid input shows only the field
                // messages.
                if (!this.Validate())
                    return;

                await NavigationHelper.ShowLoadingDialog(animated: true);

                await AuthenticationContext.ChangePassword(CardCode.Value,
                    FirstName.Value,
                    LastName.Value,
                    DateOfBirth.Value,
                    Password.Value);

                AnalyticsHelper.TrySendEvent("reset_password", "reset");

                // If the pass is not acquired, the user stays on this page even though the
                // password has already been changed.
                if (!await NaggingHelper.AcquirePass(allowDismiss: false))
                    return;

                await NavigationHelper.GoToMemberRoot();
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);

                AnalyticsHelper.TrySendEvent("reset_password", "reset_error", "card_code={0}", CardCode?.Value);
            }
            finally
            {
                // Runs on all exits, including the offline and invalid-input returns.
                await NavigationHelper.HideLoadingDialog(animated: true);
                IsBusy = false;
            }
        }

        #endregion

        #region ScanCommand

        public Command ScanCommand { get; }

        private async Task ExecuteScanCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The scanned text is validated at once, so any error shows without another
                // submit.
                await NavigationHelper.ShowScannerPage(result => { this.CardCode.Value = result.Text; this.CardCode.Validate(); });
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region HistoryCommand

        public Command HistoryCommand { get; }

        private async Task ExecuteHistoryCommand()
        {
            if (IsBusy)
                return;

            try
            {
                // The chosen entry comes back through the SIGN_IN_HISTORY_ITEM_SELECTED message,
                // not as a return value.
                await NavigationHelper.GoToRoutePopupAsync("signin_history");
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every field is validated, with no stop at the first failure, so all messages show.
        /// Example: if LastName and Password fail, FirstErrorUniqueId becomes "LastName" and the
        /// result is false.
        /// </summary>
        private Boolean Validate()
        {
            var valid = true;
            this.FirstErrorUniqueId = null;

            string[] propertyNames = new string[] { nameof(this.CardCode),
                nameof(this.FirstName),
                nameof(this.LastName),
                nameof(this.DateOfBirth),
                nameof(this.Password),
                nameof(this.ConfirmPassword) };

            foreach (var propertyName in propertyNames)
            {
                var propertyValid = Validate(propertyName);

                if (!propertyValid && String.IsNullOrEmpty(FirstErrorUniqueId))
                    this.FirstErrorUniqueId = propertyName;

                valid &= propertyValid;
            }

            return valid;
        }

        private void OnSignInHistoryItemSelected(SignInHistoryViewModel sender)
        {
            // A missing sender or selection is ignored, and the chosen code is not validated here.
            if (sender?.SelectedItem != null)
            {
                this.CardCode.Value = sender.SelectedItem.CardCode;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribes so that the disposed instance stops receiving history selections.
                MessagingCenter.Unsubscribe<SignInHistoryViewModel>(this, "SIGN_IN_HISTORY_ITEM_SELECTED");
            }
        }

        #region IValidatableViewModel

        /// <summary>
        /// Unknown names count as valid; each call also refreshes the can-execute state of
        /// SignInCommand.
        /// </summary>
        public Boolean Validate(String propertyName)
        {
            var valid = true;

            switch (propertyName)
            {
                case nameof(this.CardCode):
                    valid = this.CardCode.Validate();
                    break;
                case nameof(this.FirstName):
                    valid = this.FirstName.Validate();
                    break;
                case nameof(this.LastName):
                    valid = this.LastName.Validate();
                    break;
                case nameof(this.DateOfBirth):
                    valid = this.DateOfBirth.Validate();
                    break;
                case nameof(this.Password):
                    valid = this.Password.Validate();
                    break;
                case nameof(this.ConfirmPassword):
                    valid = this.ConfirmPassword.Validate();
                    break;
            }

            this.SignInCommand.ChangeCanExecute();

            return valid;
        }

        #endregion
    }
}
