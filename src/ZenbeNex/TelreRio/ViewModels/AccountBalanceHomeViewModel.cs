/*
 * Turns an account balance model into the home-screen balance summary: regular payment accounts
 * are summed into a headline amount and secondary amount, and each employee payment account
 * becomes its own item row. The constructor stores the partner-code lookup, creates the navigation
 * command and runs UpdateBalanceData once. Later calls replace the totals, rebuild Items and raise
 * change notifications for HasItems and HasAmount.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class AccountBalanceHomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps partner id to partner code and is used only for item icon addresses; the
        /// constructor replaces a null argument with an empty dictionary.
        /// </summary>
        private readonly IDictionary<int, PartnerCode> _partnerCodes;

        public ObservableCollection<AccountBalanceItemViewModel> Items { get; } = new ObservableCollection<AccountBalanceItemViewModel>();

        private decimal _amount;

        public decimal Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        private string _amountCurrency;

        public string AmountCurrency
        {
            get => _amountCurrency;
            set => SetProperty(ref _amountCurrency, value);
        }

        private decimal _secondaryAmount;

        public decimal SecondaryAmount
        {
            get => _secondaryAmount;
            set => SetProperty(ref _secondaryAmount, value);
        }

        private string _secondaryAmountCurrency;

        public string SecondaryAmountCurrency
        {
            get => _secondaryAmountCurrency;
            set => SetProperty(ref _secondaryAmountCurrency, value);
        }

        public bool HasItems => Items.Count > 0;

        public bool HasAmount => Amount > 0;

        public AccountBalanceHomeViewModel(AccountBalanceModel accountBalanceData, IDictionary<int, PartnerCode> partnerCodes)
        {
            _partnerCodes = partnerCodes ?? new Dictionary<int, PartnerCode>();

            AccountNavigateCommand = new Xamarin.Forms.Command(async () => await ExecuteAccountNavigateCommand());

            UpdateBalanceData(accountBalanceData);
        }

        public Xamarin.Forms.Command AccountNavigateCommand { get; }

        /// <summary>
        /// IsNavigating blocks re-entry from repeated taps, and the finally block clears it even if
        /// navigation throws.
        /// </summary>
        private async System.Threading.Tasks.Task ExecuteAccountNavigateCommand()
        {
            if (IsNavigating) {
                return;
            }

            IsNavigating = true;

            try {
                await NavigationHelper.GoToRouteAsync("account");
            }
            finally {
                IsNavigating = false;
            }
        }

        public void UpdateBalanceData(AccountBalanceModel accountBalanceData)
        {
            // A missing model, item list or account type each yield an empty sequence, so both
            // sums below become 0.
            var accountBalanceItems = accountBalanceData?.accountBalanceItems?.Where(x => x.paymentAccount?.paymentAccountType?.paymentAccountTypeId == PaymentAccountsHelper.PAYMENT_ACCOUNT_REGULAR) ?? Array.Empty<AccountBalanceItemModel>();

			// Null amounts count as zero, so regular items with amounts 10, null and 5.5 give
			// 15.5.
			Amount = accountBalanceItems.Sum(x => x.amount ?? 0M);
            AmountCurrency = accountBalanceData?.currencyCode;

			SecondaryAmount = accountBalanceItems.Sum(x => x.secondaryAmount ?? 0M);
			SecondaryAmountCurrency = accountBalanceData?.secondaryCurrencyCode;

            var expiringAccountBalanceItems = accountBalanceData?.accountBalanceItems?.Where(x => x.paymentAccount?.paymentAccountType?.paymentAccountTypeId == PaymentAccountsHelper.PAYMENT_ACCOUNT_EMPLOYEES) ?? Array.Empty<AccountBalanceItemModel>();

			Items.Clear();

			foreach (var item in expiringAccountBalanceItems)
            {
                // Accounts without an initial partner look up id 0, and when no entry matches,
                // partnerCode stays null.
                _partnerCodes.TryGetValue(item.paymentAccount?.initialPartner?.partnerId ?? 0, out var partnerCode);

                // Item currencies fall back to the header currencies assigned above, so those
                // assignments must come before this loop; the partner icon path has its leading
                // slashes trimmed before it is appended to a fixed base.
                Items.Add(new AccountBalanceItemViewModel
                {
                    Title = item.paymentAccount?.displayText,
                    Amount = item.displayAmount ?? 0M,
                    AmountCurrency = item.currencyCode ?? AmountCurrency,
                    SecondaryAmount = item.secondaryDisplayAmount ?? 0M,
                    SecondaryAmountCurrency = item.secondaryCurrencyCode ?? SecondaryAmountCurrency,
                    RedeemableBefore = item.paymentAccount?.redeemValidTo,
                    IconUrl = "https://www.loyaltycard.example/" + partnerCode?.IconUrl?.TrimStart('/')
                });
            }

            // Both flags are computed, so their changes are raised by hand.
            OnPropertyChanged("HasItems");
            OnPropertyChanged("HasAmount");
        }
    }
}
