/*
 * Declares the asynchronous account operations: listing an account's members (cards only when
 * includeCards is set), adding and removing a member, reading the balance, and reading analytics
 * data together with the saving types that go with it.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IAccountServicesClient
    {
        Task<IEnumerable<MemberBasicDataModel>> GetAccountAsync(long accountId, bool includeCards = false);

        Task AddMemberAsync(AddMemberRequestModel model);

        Task RemoveMemberAsync(long memberId);

        Task<AccountBalanceModel> GetAccountBalanceAsync(long accountId);

        Task<(IEnumerable<AnalyticsModel> data, IEnumerable<TypeModel> savingTypes)> GetAccountAnalyticsGraphAsync(long accountId);
    }
}
