/*
 * Plain data shapes for an account balance: a summary with primary and secondary currency codes
 * and a list of items, each tying a payment account to nullable amounts and display amounts in
 * both currencies.
 */
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class AccountBalanceItemModel
    {
        public PaymentAccountModel paymentAccount { get; set; }

        public decimal? amount { get; set; }

        public decimal? secondaryAmount { get; set; }

        public string currencyCode { get; set; }

        public string secondaryCurrencyCode { get; set; }

        public decimal? displayAmount { get; set; }

        public decimal? secondaryDisplayAmount { get; set; }
    }

    public class AccountBalanceModel
    {
        public string currencyCode { get; set; }

        public string secondaryCurrencyCode { get; set; }

        public IEnumerable<AccountBalanceItemModel> accountBalanceItems { get; set; }
    }
}
