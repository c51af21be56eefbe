/*
 * Builds a balance view for one payment account type. UpdateBalanceData filters the service
 * model's items by that type, sums their amounts into the header totals and rebuilds Items with
 * one item view model per entry. The two commands share the IsNavigating flag, so at most one of
 * them runs at a time. Because HasItems and HasAmount are computed, UpdateBalanceData raises their
 * change notifications itself after it rebuilds.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using System.Linq;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class AccountBalanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed at construction; it decides which balance entries UpdateBalanceData keeps.
        /// </summary>
        private readonly int _paymentAccountTypeId;
        private decimal _amount;
        private string _amountCurrency;
        private decimal _secondaryAmount;
        private string _secondaryAmountCurrency;

        public ObservableCollection<AccountBalanceItemViewModel> Items { get; } = new ObservableCollection<AccountBalanceItemViewModel>();

        public AccountBalanceViewModel(int paymentAccountTypeId = PaymentAccountsHelper.PAYMENT_ACCOUNT_REGULAR)
        {
            _paymentAccountTypeId = paymentAccountTypeId;

            AccountNavigateCommand = new Command(async () => await ExecuteAccountNavigateCommand());
            AccountBalanceItemDescriptionCommand = new Command<AccountBalanceItemViewModel>(async (x) => await ExecuteAccountBalanceItemDescriptionCommand(x));
        }

        /// <summary>
        /// Chains to the other constructor first, so the commands exist before the data is loaded.
        /// </summary>
        public AccountBalanceViewModel(AccountBalanceModel accountBalanceData, int paymentAccountTypeId = PaymentAccountsHelper.PAYMENT_ACCOUNT_REGULAR)
            : this(paymentAccountTypeId)
        {
            UpdateBalanceData(accountBalanceData);
        }

        public decimal Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public string AmountCurrency
        {
            get => _amountCurrency;
            set => SetProperty(ref _amountCurrency, value);
        }

        public decimal SecondaryAmount
        {
            get => _secondaryAmount;
            set => SetProperty(ref _secondaryAmount, value);
        }

        public string SecondaryAmountCurrency
        {
            get => _secondaryAmountCurrency;
            set => SetProperty(ref _secondaryAmountCurrency, value);
        }

        public bool HasItems => Items.Count > 0;

        /// <summary>
        /// False for a zero total and also for a negative one.
        /// </summary>
        public bool HasAmount => Amount > 0;

        public Command AccountNavigateCommand { get; }

        /// <summary>
        /// Returns at once if a navigation is already running. The finally block clears the flag
        /// even when GoToRouteAsync throws, so later taps are not blocked.
        /// </summary>
        private async Task ExecuteAccountNavigateCommand()
        {
            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;
            try
            {
                await NavigationHelper.GoToRouteAsync("account", transition: AppNavigationPage.TransitionType.None);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        public Command AccountBalanceItemDescriptionCommand { get; }

        private async Task ExecuteAccountBalanceItemDescriptionCommand(AccountBalanceItemViewModel item)
        {
            if (IsNavigating)
            {
                return;
            }
            IsNavigating = true;

            try
            {
                // An entry without a description does nothing, but it still takes the navigation
                // flag for the moment of the check.
                if (!string.IsNullOrEmpty(item.Description))
                {
                    await NavigationHelper.ShowSimpleDialog(item.Description);
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        public void UpdateBalanceData(AccountBalanceModel accountBalanceData)
        {
            // Entries whose account chain has any null link compare null to an int and so never
            // match. A null model or a null item list falls back to an empty array, so both totals
            // become zero.
            var items = (accountBalanceData?.accountBalanceItems?.Where(x => x.paymentAccount?.paymentAccountType?.paymentAccountTypeId == _paymentAccountTypeId)) ?? Array.Empty<AccountBalanceItemModel>();
            
            // Missing amounts count as zero, so amounts of 10.50, null and 4.25 sum to 14.75.
            Amount = items.Sum(x => x.amount ?? 0.00M);
            // This dereference is null-guarded like the filter above, so a null model leaves the
            // currencies null.
            AmountCurrency = accountBalanceData?.currencyCode;
            SecondaryAmount = items.Sum(x => x.secondaryAmount ?? 0.00M);
            SecondaryAmountCurrency = accountBalanceData?.secondaryCurrencyCode;

            // Clears and refills the existing collection rather than replacing it, so bindings
            // keep the same instance.
            Items.Clear();
            foreach (var item in items)
            {
                // Each entry keeps its own currency codes and uses the model-level codes, just
                // assigned above, only when its own are null.
                Items.Add(new AccountBalanceItemViewModel
                {
                    Title = item.paymentAccount?.name,
                    Description = item.paymentAccount?.description,
                    Amount = item.amount ?? 0.00M,
                    AmountCurrency = item.currencyCode ?? AmountCurrency,
                    SecondaryAmount = item.secondaryAmount ?? 0.00M,
                    SecondaryAmountCurrency = item.secondaryCurrencyCode ?? SecondaryAmountCurrency,
                    RedeemableBefore = item.paymentAccount?.redeemValidTo
                });
            }

            OnPropertyChanged(nameof(HasItems));
            OnPropertyChanged(nameof(HasAmount));
        }
    }
}
