using MiriRo.ServiceClients.Models;
using System.Threading.Tasks;

namespace ZenbeNex.TelreRio.Services
{
    /// <summary>
    /// Reads whether notifications are allowed, and member data saved in an older preferences
    /// format.
    /// </summary>
    public interface IPreferencesService
    {
        Task<bool> GetNotificationsStatus();
        MemberBasicDataModel GetLegacyMemberInfo();
    }
}
