/*
 * Changes the state of a single request by id using calls that carry no body and return nothing on
 * success. Cancel and confirm share the same path and differ only in HTTP method, and reject adds
 * a "reject" segment. Every failed status throws the exception built by the base class.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public class RequestServicesClient : BaseServicesClient, IRequestServicesClient
    {
        public RequestServicesClient(IServiceClientConfig config) : base(config) {}
        
        public async Task CancelRequestAsync(long requestId)
        {
            // Cancel uses PUT on "RequestServices/requests/{id}", the same path confirm posts to,
            // so changing this verb would turn a cancel into a confirm.
            var cancelRequestMessage = CreateRequestMessage(HttpMethod.Put, $"RequestServices/requests/{requestId}");
            var response = await HttpClient.SendAsync(cancelRequestMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "RequestServicesClient.CancelRequestAsync()").ConfigureAwait(false);
            }
        }

        public async Task ConfirmRequestAsync(long requestId)
        {
            // Confirm is a POST on the bare request path; only the method distinguishes it from
            // cancel.
            var confirmRequestMessage = CreateRequestMessage(HttpMethod.Post, $"RequestServices/requests/{requestId}");
            var response = await HttpClient.SendAsync(confirmRequestMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "RequestServicesClient.ConfirmRequestAsync()").ConfigureAwait(false);
            }
        }

        public async Task RejectRequestAsync(long requestId)
        {
            // Reject is also a POST but on the path with a "reject" suffix, for example requestId
            // 9 gives "RequestServices/requests/9/reject".
            var rejectRequestMessage = CreateRequestMessage(HttpMethod.Post, $"RequestServices/requests/{requestId}/reject");
            var response = await HttpClient.SendAsync(rejectRequestMessage).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, "RequestServicesClient.RejectRequestAsync()").ConfigureAwait(false);
            }
        }
    }
}
