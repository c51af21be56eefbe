/*
 * Data shapes for transactions: basic data with type, date, partner, member, location and amount,
 * wrapped by a full transaction that adds a payment amount, an archive document id and lists of
 * products, payment methods, savings and collections. TransactionResponseModel is what
 * CreateDonationAsync parses from a donation reply.
 */
using System;
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class LocationModel
    {
        public string displayName { get; set; }
    }

    public class TransactionBasicDataModel
    {
        public long? transactionId { get; set; }

        public TransactionTypeModel transactionType { get; set; }

        public DateTime? transactionDate { get; set; }

        public PartnerModel partner { get; set; }

        public MemberBasicDataModel memberBasicData { get; set; }

        public LocationModel location { get; set; }

        public decimal? amount { get; set; }

        public string currencyCode { get; set; }

    }

    public class TransactionModel
    {
        public TransactionBasicDataModel transactionBasicData { get; set; }
        /// <summary>
        /// paymentAmount sits outside transactionBasicData and is separate from its amount.
        /// </summary>
        public decimal? paymentAmount { get; set; }

        public string archiveDocumentId { get; set; }

        public IEnumerable<TransactionProductModel> products { get; set; }

        public IEnumerable<TransactionPaymentMethodModel> paymentMethods { get; set; }

        public IEnumerable<TransactionSavingModel> savings { get; set; }

        /// <summary>
        /// Savings and collections share TransactionSavingModel, so both carry a name, amount and
        /// currency code.
        /// </summary>
        public IEnumerable<TransactionSavingModel> collections { get; set; }

    }

    public class TransactionPaymentMethodModel
    {
        public string name { get; set; }

        public decimal? amount { get; set; }

        public string currencyCode { get; set; }
    }

    public class TransactionProductModel
    {
        public string name { get; set; }

        /// <summary>
        /// Each product carries a unit amount and unit code in addition to its amount.
        /// </summary>
        public decimal? unitAmount { get; set; }

        public string unitCode { get; set; }

        public decimal? amount { get; set; }

        public string currencyCode { get; set; }
    }

    public class TransactionResponseModel
    {
        /// <summary>
        /// CreateDonationAsync treats any resultCode other than OK as a failure.
        /// </summary>
        public string resultCode { get; set; }

        public StatusModel status { get; set; }
    }

    public class TransactionSavingModel
    {
        public string name { get; set; }

        public decimal? amount { get; set; }

        public string currencyCode { get; set; }
    }

    public class TransactionTypeModel
    {
        public int? transactionTypeId { get; set; }
    }
}
