/*
 * Backs the page for donating part of the member's account balance to one partner. The constructor
 * starts loading the balance, and once loaded the amount starts at the full balance. The amount
 * can be moved with the slider, in one-cent steps or typed as text, and Amount and AmountText are
 * kept in step both ways. Donating validates the text, asks for confirmation, sends the donation
 * and reloads the balance. It then refetches the partner's total and sends MESSAGE_DONATION_SENT.
 * Initialize, refresh and donate share IsBusy, so while one runs the others return at once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class DonationViewModel : BaseViewModel, IValidatableViewModel
    {
        /// <summary>
        /// Name of the MessagingCenter message sent after a donation once the partner's new total
        /// has been read; the donations list subscribes to it to re-sum its totals.
        /// </summary>
        public const String MESSAGE_DONATION_SENT = "MESSAGE_DONATION_SENT";

        // The amount text always takes the comma as the decimal separator, as its pattern
        // requires, whatever the current culture.
        private static readonly NumberFormatInfo _amountFormat = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        private readonly MembersStore _membersStore = MembersStore.Instance;

        private Boolean _isRefreshing;
        private AccountBalanceViewModel _accountBalance;
        private Decimal _amount;

        private readonly ITransactionServicesClient _transactionServices = DependencyServiceHelper.TransactionServicesClient;
        private readonly ICodeServicesClient _codeServices = DependencyServiceHelper.CodeServicesClient;

        /// <summary>
        /// The validator is built here rather than in a field initializer because it reads
        /// AccountBalance and writes _amount on this instance. Initialize is started through its
        /// command and not awaited, so AccountBalance stays null until the first load completes.
        /// </summary>
        public DonationViewModel(DonationItemViewModel donationItemViewModel)
        {
            this.Item = donationItemViewModel;

            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());

            DonateCommand = new Command(async () => await ExecuteDonateCommand());
            ToggleInputModeCommand = new Command(ExecuteToggleInputModeCommand);
            IncrementAmountCommand = new Command(ExecuteIncrementAmountCommand);
            DecrementAmountCommand = new Command(ExecuteDecrementAmountCommand);

            // Rules are checked in order and the first failing message is returned; null means
            // valid. Example: "12,5" matches the pattern and parses to 12.5, which fails the upper
            // bound with a balance of 10 and passes with 20. "12.5" and "1.000" already fail the
            // pattern.
            this.AmountText = new ValidatableObject<String>(x =>
            {
                if (String.IsNullOrEmpty(x))
                    return "Unesite iznos";

                // moze sadrzavati decimalu za centove: ##0 ili ##0,##
                if (!System.Text.RegularExpressions.Regex.IsMatch(x, @"^\d{1,}(?:,\d{1,2})?$"))
                    return "Unesite cijeli broj ili najviše dvije decimale";

                if (!Decimal.TryParse(x, NumberStyles.AllowDecimalPoint, _amountFormat, out var amount))
                    return "Unesite iznos u ispravnom formatu";

                if (amount <= 0)
                    return "Unesite iznos veći od 0";

                if (amount > this.AccountBalance.Amount)
                    return $"Maksimalni iznos koji možete donirati: {this.AccountBalance.Amount:N2}";

                // The value goes into the field rather than through Amount, because the Amount
                // setter rewrites AmountText in F2 form and clears its message, which would
                // replace the text being typed. Only Amount's change notice is raised by hand.
                this._amount = amount;
                OnPropertyChanged(nameof(Amount));

                return null;
            });

            this.InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("donation", "open_page", "partner_id={0}", Item.PartnerId.ToString());
        }

        #region InitializeCommand

        private Command InitializeCommand { get; }

        private async Task ExecuteInitializeCommand()
        {
            // IsBusy is shared with refresh and donate, so a call made while any of them runs is
            // dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await this.InitializeData(true);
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

        #region RefreshCommand

        public Command RefreshCommand { get; }

        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // IsRefreshing is cleared in finally together with IsBusy, so the refresh indicator
            // also stops when loading fails.
            IsRefreshing = true;

            try
            {
                await this.InitializeData(true);
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        #endregion

        #region DonateCommand

        public Command DonateCommand { get; }

        private async Task ExecuteDonateCommand()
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

                // A successful Validate also stores the typed amount in _amount, so the Amount
                // shown in the confirmation and sent below is the one in the text field. On
                // failure the field's own message is shown under the partner title.
                if (!this.AmountText.Validate())
                {
                    await NavigationHelper.ShowAlertDialog(Item.Title, this.AmountText.Message);
                    return;
                }

                // The donation itself runs only in the callback and only when the user confirms;
                // cancelling changes nothing.
                await NavigationHelper.ShowConfirmDialog(String.Empty, $"Donirat ćete {this.Amount:N2} {this.AccountBalance.AmountCurrency}.", async (confirmed) =>
                {
                    if (confirmed)
                    {
                        AnalyticsHelper.TrySendEvent("donation", "donate", "partner_id={0}", Item.PartnerId.ToString());

                        try
                        {
                            await NavigationHelper.ShowLoadingDialog(animated: true);

                            await this._transactionServices.CreateDonationAsync(Item.PartnerId, AuthenticationContext.CurrentMember.CardCode, this.Amount);

                            await NavigationHelper.ShowAlertDialog(String.Empty, "Hvala na donaciji!");

                            // Reloading the balance also resets Amount to the new full balance.
                            await InitializeData(true);

                            // Runs after the balance reload and handles its own errors, so a
                            // failure there is not reported as a failed donation.
                            await OnDonationSent();
                        }
                        catch (ServiceClientTransactionResponseException responseException)
                        {
                            // Shows the service's status description when present; if any link in
                            // that chain is null, the alert has an empty message.
                            var message = responseException.ErrorMessage?.status?.description ?? String.Empty;
                            await NavigationHelper.ShowAlertDialog("Akcija neuspješna", message);
                        }
                        catch (Exception exception)
                        {
                            await ExceptionHelper.TryHandleAsync(exception);
                        }
                    }
                }, confirmButtonText: "Doniraj", cancelButtonText: "Odustani");
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                // Runs on every exit, including the offline and invalid-amount returns, so the
                // loading dialog is hidden and IsBusy is cleared either way.
                await NavigationHelper.HideLoadingDialog(animated: true);
                IsBusy = false;
            }
        }

        #endregion

        #region ToggleInputModeCommand

        public Command ToggleInputModeCommand { get; }

        private void ExecuteToggleInputModeCommand()
        {
            // Syncs the text with the current slider amount, e.g. 12.5 becomes "12,50". Switching
            // modes never shows the error from the other mode.
            this.AmountText.Value = this.Amount.ToString("F2", _amountFormat);
            this.AmountText.Message = null;

            // IsEntryInputMode raises no change notice itself, so the two visibility properties
            // that read it are raised by hand.
            this.IsEntryInputMode = !this.IsEntryInputMode;

            OnPropertyChanged(nameof(this.ShowSliderInput));
            OnPropertyChanged(nameof(this.ShowEntryInput));
        }

        #endregion

        #region IncrementAmountCommand

        public Command IncrementAmountCommand { get; }

        private void ExecuteIncrementAmountCommand()
        {
            // Steps up one cent at a time, and only while the amount is below the balance; the
            // setter also rewrites the text field.
            if (this.Amount < this.AccountBalance.Amount)
            {
                this.Amount += 0.01m;
            }
        }

        #endregion

        #region DecrementAmountCommand

        public Command DecrementAmountCommand { get; }

        private void ExecuteDecrementAmountCommand()
        {
            if (this.Amount > 0)
            {
                this.Amount -= 0.01m;
            }
        }

        #endregion

        #region Properties

        public Boolean IsRefreshing
        {
            get { return this._isRefreshing; }
            set { this.SetProperty(ref this._isRefreshing, value); }
        }

        public DonationItemViewModel Item { get; }

        public AccountBalanceViewModel AccountBalance
        {
            get { return this._accountBalance; }
            set { this.SetProperty(ref this._accountBalance, value); }
        }

        public Decimal Amount
        {
            get { return this._amount; }
            // Every slider or step change passes through here and rewrites the text as two-decimal
            // comma text, e.g. 7 becomes "7,00", clearing any old error.
            set { this.SetProperty(ref this._amount, value, onChanged: () =>
            {
                this.AmountText.Value = this._amount.ToString("F2", _amountFormat);
                this.AmountText.Message = null;
            }); }
        }

        public ValidatableObject<String> AmountText { get; }

        public Boolean CanDonate
        {
            // False while the balance is not yet loaded, because comparing null with 0 yields
            // false; also false for a zero or negative balance.
            get { return this.AccountBalance?.Amount > 0; }
        }

        public Boolean ShowSliderInput
        {
            get { return this.CanDonate && !this.IsEntryInputMode; }
        }

        public Boolean ShowEntryInput
        {
            get { return this.CanDonate && this.IsEntryInputMode; }
        }

        private Boolean IsEntryInputMode { get; set; }

        public Decimal SliderMaximum
        {
            // Never below 0.001: a missing, zero or negative balance gives 0.001, while a balance
            // of 25 gives 25.
            get { return Math.Max(this.AccountBalance?.Amount ?? 0.001m, 0.001m); }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// After the first load the existing balance view model is updated in place, so bindings
        /// keep the same instance. The computed properties that depend on it have no backing
        /// fields, so their change notices are raised here.
        /// </summary>
        private async Task InitializeData(Boolean forceRefresh = false)
        {
            var accountBalance = await this._membersStore.GetAccountBalance(forceRefresh);

            if (this.AccountBalance == null)
            {
                this.AccountBalance = new AccountBalanceViewModel(accountBalance);
            }
            else
            {
                this.AccountBalance.UpdateBalanceData(accountBalance);
            }

            OnPropertyChanged(nameof(this.CanDonate));
            OnPropertyChanged(nameof(this.SliderMaximum));
            OnPropertyChanged(nameof(this.ShowSliderInput));
            OnPropertyChanged(nameof(this.ShowEntryInput));

            // ne mogu koristiti AccountBalance.Amount direktno, jer ce se audtomatski reflektirati na slider
            this.Amount = Math.Max(this.AccountBalance.Amount, 0);
        }

        /// <summary>
        /// Refetches all partner actions to read this partner's new total into Item.Amount; the
        /// message is sent only when the partner is found. Offline it returns without doing
        /// anything, and errors are handled here rather than passed to the caller.
        /// </summary>
        private async Task OnDonationSent()
        {
            if (!ConnectivityHelper.HasInternetAccess)
                return;

            try
            {
                var partnerActions = await this._codeServices.GetPartnerActions();
                var partnerAction = partnerActions.FirstOrDefault(x => x.partner.partnerId == Item.PartnerId);
                if (partnerAction != null)
                {
                    this.Item.Amount = partnerAction.amount ?? 0m;
                    MessagingCenter.Send(this, DonationViewModel.MESSAGE_DONATION_SENT);
                }
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
        }

        #endregion

        #region IValidatableViewModel

        /// <summary>
        /// Only AmountText has a rule; any other property name counts as valid.
        /// </summary>
        public bool Validate(String propertyName)
        {
            var valid = true;

            if (propertyName == nameof(this.AmountText))
            {
                valid = this.AmountText.Validate();
            }

            return valid;
        }

        #endregion
    }
}
