/*
 * Declares member operations: signing in and out, registration, changing profile data and
 * password, and reading a member's answers, requests, clubs and channel restrictions. Most calls
 * take the member id explicitly. Sign-in, registration and the change calls return the member's
 * basic data.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IMemberServicesClient
    {
        Task<MemberBasicDataModel> LoginAsync(string username, string password, bool rememberMe);

        Task LogoutAsync();

        Task<MemberBasicDataModel> RegistrationAsync(RegistrationRequestModel model);

        Task<MemberBasicDataModel> ChangeMemberAsync(long memberId, ChangeDataRequestModel model);

        /// <summary>
        /// This overload takes the id and both passwords directly, with the old password optional;
        /// the next one takes everything in a single input model.
        /// </summary>
        Task<MemberBasicDataModel> ChangePasswordAsync(long memberId, string password, string oldPassword = null);

        Task<MemberBasicDataModel> ChangePasswordAsync(PasswordChangeInputModel model);

        Task<MemberBasicDataModel> GetMemberBasicDataAsync(long memberId);

        Task<IEnumerable<ApplicationFormAnswerModel>> MemberAnswersAsync(long memberId);

        Task<IEnumerable<RequestModel>> MemberRequestsAsync(long memberId);

        Task SetPrimaryMemberAsync(long memberId);

        Task<MemberClubsModel> MemberClubsAsync(long memberId, int? clubCategoryId = null);

        Task<IEnumerable<ChannelRestrictionModel>> ChannelRestrictionsAsync(long memberId);

        /// <summary>
        /// Replaces the member's channel restrictions with the given set, in the same model type
        /// that ChannelRestrictionsAsync returns.
        /// </summary>
        Task SetChannelRestrictionsAsync(long memberId, IEnumerable<ChannelRestrictionModel> model);

        Task SuspendMemberAsync(long memberId, string reason);
    }
}
