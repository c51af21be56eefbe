/*
 * Declares the asynchronous offer operations: grouped listing with optional filters, reading one
 * or several offers, marking an offer as a favorite, and confirming an offer for a channel and
 * status code.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface ICampaignServicesClient
    {
        Task<IEnumerable<DigitalSubjectOffersGroupedModel>> GetDigitalSubjectOffersBasicAsync(IEnumerable<int> partnerIds = null, IEnumerable<int> categoryIds = null, bool? isFavorite = null, bool? isNew = null, bool? isLandingPage = null, int? offerTypeGroupCategoryId = null, bool fetchAsAnonymous = false);

        /// <summary>
        /// Each requested offer is a pair of an audience offer id and an optional subject offer
        /// instance, so one batch can mix pairs that have an instance with pairs that don't.
        /// </summary>
        Task<IEnumerable<DigitalSubjectOfferModel>> GetDigitalSubjectOffersAsync(IEnumerable<(long AudienceOfferId, long? SubjectOfferInstance)> digitalOfferIds, bool fetchAsAnonymous = false);

        Task<DigitalSubjectOfferModel> GetDigitalSubjectOfferAsync(long audienceOfferId, long? subjectOfferInstance = null, bool fetchAsAnonymous = false);

        Task<DigitalSubjectOfferModel> SetDigitalSubjectOfferFavoriteAsync(long audienceOfferId, long subjectOfferInstance, bool isFavorite);

        Task ConfirmSubjectOfferAsync(long subjectOfferId, int channelId, string sourceStatusCode);
    }
}
