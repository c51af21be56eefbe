/*
 * Plain data describing a payment account and its type id: names and texts, a redemption window,
 * the initial partner, a whole-number discount percentage and terms-and-conditions link data.
 */
using System;

namespace MiriRo.ServiceClients.Models
{
    public class PaymentAccountModel
    {
        public PaymentAccountTypeModel paymentAccountType { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        /// <summary>
        /// Both window dates are nullable, so either end may be absent.
        /// </summary>
        public DateTime? redeemValidFrom { get; set; }

        public DateTime? redeemValidTo { get; set; }

        public PartnerModel initialPartner { get; set; }

        public int? discountPercentage { get; set; }

        public string displayText { get; set; }

        public string termsAndConditionsUrl { get; set; }

        public string termsAndConditionsLabel { get; set; }
    }

    public class PaymentAccountTypeModel
    {
        public int? paymentAccountTypeId { get; set; }
    }
}
