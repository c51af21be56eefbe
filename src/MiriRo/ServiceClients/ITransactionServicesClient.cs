/*
 * Reads an account's transactions with many optional filters, and creates a donation to a partner
 * from a card.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface ITransactionServicesClient
    {
        /// <summary>
        /// Only accountId is required. Every other parameter is an optional filter or paging value
        /// (showItemsOnPage, showPageNumber), and useInternalEndpoint defaults to true.
        /// </summary>
        Task<IEnumerable<TransactionModel>> GetTransactionsAsync(long accountId, int? accountPeriodId = null, int? accountPeriodOrdinal = null, int? thresholdGroupId = null, int? partnerId = null, DateTime? transactionDateFrom = null, DateTime? transactionDateTo = null, long? transactionId = null, string transactionCode = null, string billCode = null, IEnumerable<int> transactionTypeIds = null, IEnumerable<int> transactionItemTypeIds = null, bool? getChildTransactions = null, int? paymentAccountId = null, int? stickerId = null, int? transactionFilterTypeId = null, int? showItemsOnPage = null, int? showPageNumber = null, bool useInternalEndpoint = true);

        Task<TransactionResponseModel> CreateDonationAsync(int partnerId, string cardCode, decimal amount);
    }
}
