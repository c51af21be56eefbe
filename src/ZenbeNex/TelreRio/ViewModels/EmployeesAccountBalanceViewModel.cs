/*
 * Shows the employees' payment accounts from a balance model. It builds one item view model per
 * employee-type entry and decorates each with a partner icon, a discount label and a terms link
 * found through the partner-code map passed to the constructor. The constructor creates the
 * command before loading data. The terms command opens the link in an external launcher, and the
 * shared IsNavigating flag stops overlapping taps.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class EmployeesAccountBalanceViewModel : BaseViewModel
    {
        private readonly IDictionary<int, PartnerCode> _partnerCodes;
        private string _amountCurrency;
        private string _secondaryAmountCurrency;

        public ObservableCollection<AccountBalanceItemViewModel> Items { get; } = new ObservableCollection<AccountBalanceItemViewModel>();

        public EmployeesAccountBalanceViewModel(AccountBalanceModel accountBalanceData, IDictionary<int, PartnerCode> partnerCodes)
        {
            // A null map becomes an empty one, so the TryGetValue calls below need no null check.
            _partnerCodes = partnerCodes ?? new Dictionary<int, PartnerCode>();

            TermsAndConditionsNavigateCommand = new Command<AccountBalanceItemViewModel>(async (x) => await ExecuteTermsAndConditionsNavigateCommand(x));
            UpdateBalanceData(accountBalanceData);
        }

        public string AmountCurrency
        {
            get => _amountCurrency;
            set => SetProperty(ref _amountCurrency, value);
        }

        public string SecondaryAmountCurrency
        {
            get => _secondaryAmountCurrency;
            set => SetProperty(ref _secondaryAmountCurrency, value);
        }

        public bool HasItems => Items.Count > 0;

        public Command TermsAndConditionsNavigateCommand { get; }

        private async Task ExecuteTermsAndConditionsNavigateCommand(AccountBalanceItemViewModel item)
        {
            if (IsNavigating)
            {
                return;
            }
            IsNavigating = true;

            try
            {
                if (!string.IsNullOrEmpty(item.TermsAndConditionsUrl))
                {
                    try
                    {
                        // Launcher failures are only logged and not rethrown. The finally block
                        // still clears the navigation flag.
                        await Launcher.OpenAsync(item.TermsAndConditionsUrl);
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionHelper.Log(ex);
                    }
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        public void UpdateBalanceData(AccountBalanceModel accountBalanceData)
        {
            // The currencies are read from the top-level model before filtering. They serve as the
            // fallback for entries without their own codes.
            AmountCurrency = accountBalanceData.currencyCode;
            SecondaryAmountCurrency = accountBalanceData.secondaryCurrencyCode;

            // Keeps only entries whose account type is the employees type. Entries with a null
            // link in that chain are dropped.
            var items = (accountBalanceData?.accountBalanceItems?.Where(x => x.paymentAccount?.paymentAccountType?.paymentAccountTypeId == PaymentAccountsHelper.PAYMENT_ACCOUNT_EMPLOYEES)) ?? Array.Empty<AccountBalanceItemModel>();

            Items.Clear();
            foreach (var item in items)
            {
                // A missing partner id looks up key 0. When no entry is found, partnerCode stays
                // null and the icon and link parts that depend on it are empty.
                _partnerCodes.TryGetValue(item.paymentAccount?.initialPartner?.partnerId ?? 0, out var partnerCode);

                // Uses the display amounts rather than the raw amounts. The icon path has its
                // leading slashes trimmed so it joins the fixed base with one separator, and when
                // there is no partner code it leaves only the base. A discount of 15 becomes
                // "15%", and a missing one becomes "0%".
                Items.Add(new AccountBalanceItemViewModel
                {
                    Title = item.paymentAccount?.displayText,
                    Amount = item.displayAmount ?? 0.00M,
                    AmountCurrency = item.currencyCode ?? AmountCurrency,
                    SecondaryAmount = item.secondaryDisplayAmount ?? 0.00M,
                    SecondaryAmountCurrency = item.secondaryCurrencyCode ?? SecondaryAmountCurrency,
                    RedeemableAfter = item.paymentAccount?.redeemValidFrom,
                    RedeemableBefore = item.paymentAccount?.redeemValidTo,
                    IconUrl = $"https://www.cardportal.example/{partnerCode?.IconUrl?.TrimStart('/')}",
                    DiscountAmount = $"{item.paymentAccount?.discountPercentage ?? 0}%",
                    TermsAndConditionsLabel = item.paymentAccount?.termsAndConditionsLabel,
                    TermsAndConditionsUrl = item.paymentAccount?.termsAndConditionsUrl
                });
            }

            // HasItems is computed, so it has to be announced after the collection is rebuilt.
            OnPropertyChanged(nameof(HasItems));
        }
    }
}
