/*
 * Calls the transaction service over HTTP through the base client's HttpClient: one method lists
 * an account's transactions with optional filters in the query string, the other posts a donation
 * as JSON. Both build a message with CreateRequestMessage, send it and turn a non-success status
 * into an exception from CreateServiceClientExceptionAsync before reading any body. The donation
 * call then checks the parsed result code and raises ServiceClientTransactionResponseException
 * unless it is OK, so callers get a result only when both checks pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    /// <summary>
    /// Takes HttpClient, request creation, response parsing and the JSON formatter from
    /// BaseServicesClient; the config goes straight to the base constructor.
    /// </summary>
    public class TransactionServicesClient : BaseServicesClient, ITransactionServicesClient
    {
        public TransactionServicesClient(IServiceClientConfig config) : base(config) { }

        /// <summary>
        /// Builds one name/value pair per scalar filter, then one repeated pair per id in each
        /// list, so transactionTypeIds {1, 2} add transactionTypeId=1 and transactionTypeId=2. A
        /// null filter formats as an empty string and is dropped, so only supplied filters reach
        /// the URL, while accountId is always sent; a bool is written as True or False. The body is
        /// parsed against a shape with a transactions array, which is returned, or null when the
        /// parse yields null.
        /// </summary>
        public async Task<IEnumerable<TransactionModel>> GetTransactionsAsync(long accountId,
                                                                    int? accountPeriodId = null,
                                                                    int? accountPeriodOrdinal = null,
                                                                    int? thresholdGroupId = null,
                                                                    int? partnerId = null,
                                                                    DateTime? transactionDateFrom = null,
                                                                    DateTime? transactionDateTo = null,
                                                                    long? transactionId = null,
                                                                    string transactionCode = null,
                                                                    string billCode = null,
                                                                    IEnumerable<int> transactionTypeIds = null,
                                                                    IEnumerable<int> transactionItemTypeIds = null,
                                                                    bool? getChildTransactions = null,
                                                                    int? paymentAccountId = null,
                                                                    int? stickerId = null,
                                                                    int? transactionFilterTypeId = null,
                                                                    int? showItemsOnPage = null,
                                                                    int? showPageNumber = null,
                                                                    bool useInternalEndpoint = true)
        {
            // prepare query string parameters
            var queryStringParameters = new (string name, string value)[]
            {
                ("accountId", $"{accountId}"),
                ("accountPeriodId", $"{accountPeriodId}"),
                ("accountPeriodOrdinal", $"{accountPeriodOrdinal}"),
                ("thresholdGroupId", $"{thresholdGroupId}"),
                ("partnerId", $"{partnerId}"),
                ("transactionDateFrom", transactionDateFrom?.ToString("dd.MM.yyyy HH:mm:ss")),
                ("transactionDateTo", transactionDateTo?.ToString("dd.MM.yyyy HH:mm:ss")),
                ("transactionId", $"{transactionId}"),
                ("transactionCode", transactionCode),
                ("billCode", billCode),
                ("getChildTransactions", $"{getChildTransactions}"),
                ("paymentAccountId", $"{paymentAccountId}"),
                ("stickerId", $"{stickerId}"),
                ("transactionFilterTypeId", $"{transactionFilterTypeId}"),
                ("showItemsOnPage", $"{showItemsOnPage}"),
                ("showPageNumber", $"{showPageNumber}"),
            }.ToList();

            // list multivalue parameters
            if (transactionTypeIds?.Count() > 0)
            {
                // The lifted comparison null > 0 is false, so a null list is skipped by the guard.
                queryStringParameters.AddRange(transactionTypeIds.Select(x => ("transactionTypeId", $"{x}")));
            }

            if (transactionItemTypeIds?.Count() > 0)
            {
                // Item type ids repeat the same way under transactionItemTypeId.
                queryStringParameters.AddRange(transactionItemTypeIds.Select(x => ("transactionItemTypeId", $"{x}")));
            }

            // Pairs with an empty name or value are skipped, and values are URL-escaped, so a
            // code or date containing '&', '=' or a space stays a single value.
            string toQueryString(IEnumerable<(string name, string value)> parameters) =>
                string.Join("&", parameters.Where(x => !string.IsNullOrEmpty(x.name) && !string.IsNullOrEmpty(x.value)).Select(x => $"{x.name}={Uri.EscapeDataString(x.value)}"));

            // send request message
            var url = useInternalEndpoint ? $"TransactionServices/private/transactions?{toQueryString(queryStringParameters)}" : $"TransactionServices/transactions?{toQueryString(queryStringParameters)}";

            // The private path is used unless useInternalEndpoint is false; both paths get the
            // same query string.
            var request = CreateRequestMessage(HttpMethod.Get, url);

            // get http result
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            // The exception is thrown before parsing, so an error body is never read as
            // transactions.
            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, $"{nameof(TransactionServicesClient)}.{nameof(GetTransactionsAsync)}()").ConfigureAwait(false);
            }

            // get result
            var result = await ParseAnonymousResponseMessageAsync(response, new { transactions = new TransactionModel[] { } }).ConfigureAwait(false);

            // return result
            return result?.transactions;
        }

        public async Task<TransactionResponseModel> CreateDonationAsync(int partnerId, string cardCode, decimal amount)
        {
            var request = CreateRequestMessage(HttpMethod.Post, $"TransactionServices/transactions/donation", message =>
            {
                // The anonymous type's property names become the JSON field names, so renaming a
                // parameter renames the field sent.
                var content = new { partnerId, cardCode, amount };
                // content.GetType() hands the anonymous type to the formatter so all three
                // properties are written.
                message.Content = new ObjectContent(content.GetType(), content, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, $"{nameof(TransactionServicesClient)}.{nameof(CreateDonationAsync)}()").ConfigureAwait(false);
            }

            var result = await ParseResponseMessageAsync<TransactionResponseModel>(response).ConfigureAwait(false);

            // The string comparison is exact and case-sensitive; a null resultCode also fails it.
            if(result.resultCode != "OK")
            {
                // Status id, name and description are joined with colons, e.g. id 7, name A,
                // description B gives "7: A: B"; absent parts print empty, and the whole result
                // travels with the exception.
                throw new ServiceClientTransactionResponseException($"{result?.status?.statusId}: {result?.status?.name}: {result?.status?.description}", result);
            }

            // Reached only when the status was a success and resultCode is OK.
            return result;
        }
    }
}
