using System.Threading.Tasks;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Services;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>
    /// The head's preferences: notifications are allowed (this head shows every notification), and
    /// there is no session of an earlier app version to carry over.
    /// </summary>
    public sealed class PreferencesService : IPreferencesService
    {
        public Task<bool> GetNotificationsStatus() => Task.FromResult(true);

        public MemberBasicDataModel GetLegacyMemberInfo() => null;
    }
}
