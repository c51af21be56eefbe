/*
 * Sends one analytics event, described by an action, a category and an input string.
 */
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface ILoyaltyAnalyticsServicesClient
    {
        Task LogEvent(string action, string category, string input);
    }
}
