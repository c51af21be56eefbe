/*
 * Reports device state: a version upgrade, the messaging token, and whether messaging is allowed.
 */
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IMobileServicesClient
    {
        Task SetVersionUpgradeAsync();
        Task SetMessagingTokenAsync(string token);
        Task SetMessagingTokenStatusAsync(bool isAllowed);
    }
}
