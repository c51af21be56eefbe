/*
 * Acts on a member request, identified by its id, by cancelling, confirming or rejecting it.
 */
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IRequestServicesClient
    {
        Task CancelRequestAsync(long requestId);
        Task ConfirmRequestAsync(long requestId);
        Task RejectRequestAsync(long requestId);
    }
}
