/*
 * Declares club membership operations: activating, changing and deactivating a membership, and
 * reading a member's application form answers for a club.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IClubServicesClient
    {
        Task ActivateMembershipAsync(ActivateClubRequestModel model);

        Task ChangeMembershipAsync(ChangeClubRequestModel model);

        /// <summary>
        /// Only the club and member ids are required; the level, the force flag and the end date
        /// are optional.
        /// </summary>
        Task DeactivateMembershipAsync(int clubId, long memberId, int? subjectLevelId = null, bool forceDeactivate = false, DateTime? validTo = null);

        Task<IEnumerable<ApplicationFormAnswerModel>> GetAnswersAsync(int clubId, long memberId);
    }
}
