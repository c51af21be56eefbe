/*
 * Wraps the account endpoints of the REST backend: each method builds a request through the base
 * class's CreateRequestMessage, so it carries the config's client headers and bearer token, then
 * sends it on the shared HttpClient. A success status is parsed from JSON into a model. Bodies
 * that wrap their data, such as the members list or the analytics pair, are read through an
 * anonymous shape. Any other status is turned by the base class into a typed service-client
 * exception and thrown, so callers only ever get data or an exception.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    /// <summary>
    /// Typed client for the account endpoints: the members of an account, joining and leaving it,
    /// its balance and its savings analytics.
    /// </summary>
    public class AccountServicesClient : BaseServicesClient, IAccountServicesClient
    {
        public AccountServicesClient(IServiceClientConfig config) : base(config) {}

        public async Task<IEnumerable<MemberBasicDataModel>> GetAccountAsync(long accountId, bool includeCards = false)
        {
            // The bool is formatted by interpolation, so the query reads includeCards=True or
            // includeCards=False.
            var accountMessage = CreateRequestMessage(HttpMethod.Get, $"AccountServices/accounts/{accountId}/members?includeCards={includeCards}");
            var response = await HttpClient.SendAsync(accountMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The body is expected as an object with a members array; the anonymous instance
                // only supplies that shape.
                var accountMembersModel = await ParseAnonymousResponseMessageAsync(response, contentDefinition: new
                {
                    members = new MemberBasicDataModel[0]
                }).ConfigureAwait(false);

                // Null when the response has no content or is 204, because the base parser then
                // returns the default of the shape.
                return accountMembersModel?.members;
            }
            else
            {
                // CreateServiceClientExceptionAsync returns the exception and does not throw it;
                // it is awaited here and then thrown, with this method's name in its message.
                throw await CreateServiceClientExceptionAsync(response, "AccountServicesClient.GetAccountAsync()").ConfigureAwait(false);
            }
        }

        public async Task AddMemberAsync(AddMemberRequestModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("Argument 'model' cannot be null");
            }

            // The build callback runs after the headers are set, so the JSON body is attached
            // last, serialized with the shared formatter and its date format.
            var addMemberMessage = CreateRequestMessage(HttpMethod.Post, "AccountServices/accounts/members", message =>
            {
                message.Content = new ObjectContent<AddMemberRequestModel>(model, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(addMemberMessage).ConfigureAwait(false);

            // A success carries no data back, so only failures are acted on.
            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "AccountServicesClient.AddMemberAsync()").ConfigureAwait(false);
            }
        }

        public async Task RemoveMemberAsync(long memberId)
        {
            // The member is addressed by id alone; no account id or body is sent.
            var removeMemberMessage = CreateRequestMessage(HttpMethod.Delete, $"AccountServices/accounts/members/{memberId}");
            var response = await HttpClient.SendAsync(removeMemberMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "AccountServicesClient.RemoveMemberAsync()").ConfigureAwait(false);
            }
        }

        public async Task<AccountBalanceModel> GetAccountBalanceAsync(long accountId)
        {
            var balanceMessage = CreateRequestMessage(HttpMethod.Get, $"AccountServices/accounts/{accountId}/balance");
            var response = await HttpClient.SendAsync(balanceMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // Yields null for an empty or 204 response instead of a balance.
                return await ParseResponseMessageAsync<AccountBalanceModel>(response).ConfigureAwait(false);
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "AccountServicesClient.GetAccountBalanceAsync()").ConfigureAwait(false);
            }
        }

        public async Task<(IEnumerable<AnalyticsModel> data, IEnumerable<TypeModel> savingTypes)> GetAccountAnalyticsGraphAsync(long accountId)
        {
            var analyticsMessage = CreateRequestMessage(HttpMethod.Get, $"AccountServices/accounts/{accountId}/analytics/graph");
            var response = await HttpClient.SendAsync(analyticsMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // Both arrays are read from one object whose properties are named data and
                // savingTypes.
                var analyticsModel = await ParseAnonymousResponseMessageAsync(response, contentDefinition: new
                {
                    data = new AnalyticsModel[0],
                    savingTypes = new TypeModel[0]
                }).ConfigureAwait(false);

                // Either item can be null: both are when the body is empty, and one is when the
                // JSON lacks that property.
                return (analyticsModel?.data, analyticsModel?.savingTypes);
            }
            else
            {
                // 401 and 403 come back as their own exception types; every other failure is an
                // error-message exception.
                throw await CreateServiceClientExceptionAsync(response, "AccountServicesClient.GetAccountAnalyticsGraphAsync()").ConfigureAwait(false);
            }
        }
    }
}
