/*
 * Sends device-related updates to the mobile endpoints, each method making a single PUT through
 * the inherited request helpers. A non-success status throws the exception built by
 * CreateServiceClientExceptionAsync, and success returns nothing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public class MobileServicesClient : BaseServicesClient, IMobileServicesClient
    {
        public MobileServicesClient(IServiceClientConfig config) : base(config) {}

        public async Task SetVersionUpgradeAsync()
        {
            // A PUT with no body; the request itself is the whole message.
            var versionMessage = CreateRequestMessage(HttpMethod.Put, "MobileServices/version");
            var response = await HttpClient.SendAsync(versionMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MobileServicesClient.SetVersionUpgradeAsync()").ConfigureAwait(false);
            }
        }

        public async Task SetMessagingTokenAsync(string token)
        {
             var messagingTokenMessage = CreateRequestMessage(HttpMethod.Put, "MobileServices/messagingToken", message =>
            {
                // Builds an anonymous object whose single property is named token, which the JSON
                // formatter serializes as the body.
                var model = new 
                {
                    token
                };

                // The non-generic ObjectContent takes the runtime type because an anonymous type
                // cannot be written as a generic argument.
                message.Content = new ObjectContent(model.GetType(), model, JSON_MEDIA_TYPE_FORMATTER);
            });
            var response = await HttpClient.SendAsync(messagingTokenMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MobileServicesClient.SetMessagingTokenAsync()").ConfigureAwait(false);
            }
        }

        public async Task SetMessagingTokenStatusAsync(bool isAllowed)
        {
            // bool.ToString() gives "True" or "False", and ToLower turns these into "true" or
            // "false". For example, false targets "MobileServices/messagingToken/allowed/false".
            var messagingTokenStatusMessage = CreateRequestMessage(HttpMethod.Put, "MobileServices/messagingToken/allowed/" + isAllowed.ToString().ToLower());
            var response = await HttpClient.SendAsync(messagingTokenStatusMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "MobileServicesClient.SetMessagingTokenStatusAsync()").ConfigureAwait(false);
            }
        }
    }
}
