/*
 * Holds the display values of one balance entry and derives bindable strings from them. Its
 * properties are plain auto-properties that raise no change notifications, so they must be filled
 * in before the item is shown.
 */
using System;
namespace ZenbeNex.TelreRio.ViewModels
{
    public class AccountBalanceItemViewModel : BaseViewModel
    {
        public AccountBalanceItemViewModel()
        {
        }

        public string Description { get; set; }

        public decimal Amount { get; set; }

        public string AmountCurrency { get; set; }

        public decimal SecondaryAmount { get; set; }

        public string SecondaryAmountCurrency { get; set; }

        public DateTime? RedeemableAfter { get; set; }

        public DateTime? RedeemableBefore { get; set; }

        public string DiscountAmount { get; set; }

        public string TermsAndConditionsLabel { get; set; }

        public string TermsAndConditionsUrl { get; set; }

        public string IconUrl { get; set; }

        /// <summary>
        /// Uses two decimals in the current culture, so Amount 12.5 with "EUR" gives "12.50 EUR".
        /// The bracketed secondary part is added only when its currency is non-empty, and Trim
        /// drops the trailing space that a null AmountCurrency leaves.
        /// </summary>
        public string AmountsFormatted
        {
            get
            {
                string result = string.Format("{0:N2} {1}", Amount, AmountCurrency);
                if (!string.IsNullOrEmpty(SecondaryAmountCurrency))
                {
                    result += string.Format(" ({0:N2} {1})", SecondaryAmount, SecondaryAmountCurrency);
                }

                return result.Trim();
            }
        }

        /// <summary>
        /// Null when no date is set; otherwise it gives month and four-digit year, each followed by
        /// a period.
        /// </summary>
        public string RedeemableAfterMonth => RedeemableAfter?.ToString("MM.yyyy.");

        public string RedeemableBeforeMonth => RedeemableBefore?.ToString("MM.yyyy.");
    }
}
