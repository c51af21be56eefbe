/*
 * Wraps the campaign service's digital-offer and offer-confirmation endpoints behind typed async
 * methods. Each method picks a relative path, and lets CreateRequestMessage build the request,
 * filling the body in a callback where one is needed. It sends the request through the shared
 * HttpClient and then either parses a success body or throws the exception that
 * CreateServiceClientExceptionAsync builds from the failed response. The fetchAsAnonymous flag
 * switches both the path, to a "nonmember" route, and the requiresAuthentication argument, so the
 * two always change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    public class CampaignServicesClient : BaseServicesClient, ICampaignServicesClient
    {
        public CampaignServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task<IEnumerable<DigitalSubjectOffersGroupedModel>> GetDigitalSubjectOffersBasicAsync(
            IEnumerable<int> partnerIds = null,
            IEnumerable<int> categoryIds = null,
            bool? isFavorite = null, 
            bool? isNew = null, 
            bool? isLandingPage = null, 
            int? offerTypeGroupCategoryId = null,
            bool fetchAsAnonymous = false)
        {
            // The anonymous flag picks the nonmember route here and also turns off
            // requiresAuthentication below, so the route and the authentication argument cannot
            // drift apart.
            var urlRelativePath = fetchAsAnonymous
                ? "CampaignServices/offers/digital/nonmember/basic"
                : "CampaignServices/offers/digital/basic";
            var request = CreateRequestMessage(
                HttpMethod.Post,
                urlRelativePath,
                message =>
                {
                    // Every filter goes into the body even when null, so what the service receives
                    // for an unset filter depends on how the JSON formatter writes nulls.
                    var model = new
                    {
                        partnerIds = partnerIds,
                        categoryIds = categoryIds,
                        isFavorite = isFavorite,
                        isNew = isNew,
                        isLandingPage = isLandingPage,
                        offerTypeGroupCategoryId = offerTypeGroupCategoryId
                    };

                    // The anonymous type has no name the generic ObjectContent could use, so its
                    // runtime type is passed explicitly.
                    message.Content = new ObjectContent(
                        model.GetType(),
                        model,
                        JSON_MEDIA_TYPE_FORMATTER);
                }, requiresAuthentication: !fetchAsAnonymous);

            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The empty template only gives the parser the expected shape, an object whose
                // offerGroups property holds the groups.
                var digitalOffersResponse = await this.ParseAnonymousResponseMessageAsync(response,
                    new {offerGroups = new DigitalSubjectOffersGroupedModel[] { } })
                .ConfigureAwait(false);

                // A null parse result yields null rather than an empty sequence, so callers must
                // handle both.
                return digitalOffersResponse?.offerGroups;
            }

            // The label passed here, for example
            // "CampaignServicesClient.GetDigitalSubjectOffersBasicAsync()", identifies the failing
            // call in the thrown exception.
            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CampaignServicesClient)}.{nameof(this.GetDigitalSubjectOffersBasicAsync)}()")
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<DigitalSubjectOfferModel>> GetDigitalSubjectOffersAsync(
            IEnumerable<(long AudienceOfferId, long? SubjectOfferInstance)> digitalOfferIds,
            bool fetchAsAnonymous = false)
        {
            // Count() enumerates the sequence once here, and the Select below enumerates it again
            // when the body is serialized, so a one-shot sequence would arrive empty.
            if (digitalOfferIds == null || digitalOfferIds.Count() == 0)
            {
                throw new ArgumentException($"{nameof(digitalOfferIds)} cannot be null or empty");
            }

            var urlRelativePath = fetchAsAnonymous
                ? "CampaignServices/offers/digital/nonmember"
                : "CampaignServices/offers/digital";

            var request = CreateRequestMessage(HttpMethod.Post, urlRelativePath, message =>
            {
                object model = null;

                // Members send pairs of audienceOfferId and subjectOfferInstance. Anonymous
                // callers send only a flat array of audience offer ids, and any instance values
                // are dropped.
                if (!fetchAsAnonymous)
                {
                    model = digitalOfferIds.Select(x => new
                    {
                        audienceOfferId = x.AudienceOfferId,
                        subjectOfferInstance = x.SubjectOfferInstance
                    });
                }
                else
                {
                    // Select is lazy, so the ids are read only when the formatter writes the
                    // content during SendAsync.
                    model = digitalOfferIds.Select(x => x.AudienceOfferId);
                }
                message.Content = new ObjectContent(model.GetType(), model, JSON_MEDIA_TYPE_FORMATTER);
            }, requiresAuthentication: !fetchAsAnonymous);

            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var digitalOffersResponse = await this.ParseAnonymousResponseMessageAsync(response,
                    new {subjectOffers = new DigitalSubjectOfferModel[] { } })
                .ConfigureAwait(false);

                return digitalOffersResponse?.subjectOffers;
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CampaignServicesClient)}.{nameof(this.GetDigitalSubjectOffersAsync)}()")
                .ConfigureAwait(false);
        }

        public async Task<DigitalSubjectOfferModel> GetDigitalSubjectOfferAsync(
            long audienceOfferId,
            long? subjectOfferInstance = null,
            bool fetchAsAnonymous = false)
        {
            // Only the member route embeds the instance in the path, so it is checked up front. An
            // anonymous call may omit it.
            if (!fetchAsAnonymous && !subjectOfferInstance.HasValue)
            {
                throw new ArgumentNullException($"{nameof(subjectOfferInstance)} is required for authenticated requests");
            }

            // if fetchAsAnonymous fetches product without providing subject instance otherwise an error will be thrown
            var urlRelativePath = fetchAsAnonymous
                ? $"CampaignServices/offers/digital/nonmember/{audienceOfferId}"
                : $"CampaignServices/offers/digital/{audienceOfferId}/{subjectOfferInstance}";

            // For example, audienceOfferId 42 with instance 7 gives
            // "CampaignServices/offers/digital/42/7", while anonymous gives
            // "CampaignServices/offers/digital/nonmember/42".
            var request = CreateRequestMessage(HttpMethod.Get, urlRelativePath, requiresAuthentication: !fetchAsAnonymous);
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await this.ParseResponseMessageAsync<DigitalSubjectOfferModel>(response).ConfigureAwait(false);
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CampaignServicesClient)}.{nameof(this.GetDigitalSubjectOfferAsync)}()")
                .ConfigureAwait(false);
        }

        public async Task<DigitalSubjectOfferModel> SetDigitalSubjectOfferFavoriteAsync(
            long audienceOfferId,
            long subjectOfferInstance,
            bool isFavorite)
        {
            const string separator = "&";

            // The flag is sent as "1" or "0". The Where filter never drops it, since neither
            // string is empty.
            var paramsRaw = new Dictionary<string, string>
            {
                { "isFavorite", isFavorite ? "1" : "0" }
            }.Where(x => !string.IsNullOrEmpty(x.Value));
            var parametersString = string.Join(separator, paramsRaw.Select(x => $"{x.Key}={x.Value}"));

            // With offer 42, instance 7 and isFavorite true the path becomes
            // "CampaignServices/offers/digital/42/7/favorite?isFavorite=1". No
            // requiresAuthentication argument is passed, so the helper's default applies.
            var request = CreateRequestMessage(HttpMethod.Put,
                $"CampaignServices/offers/digital/{audienceOfferId}/{subjectOfferInstance}/favorite?{parametersString}");
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await this.ParseResponseMessageAsync<DigitalSubjectOfferModel>(response).ConfigureAwait(false);
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CampaignServicesClient)}.{nameof(this.SetDigitalSubjectOfferFavoriteAsync)}()")
                .ConfigureAwait(false);
        }

        public async Task ConfirmSubjectOfferAsync(
            long subjectOfferId, int channelId, string sourceStatusCode)
        {
            var request = CreateRequestMessage(HttpMethod.Post,
                $"CampaignServices/offers/{subjectOfferId}/confirm", message =>
                {
                    // The body carries the channel id and the source status code as properties
                    // named after the parameters.
                    var context = new
                    {
                        channelId,
                        sourceStatusCode
                    };
                    message.Content = new ObjectContent(context.GetType(), context, JSON_MEDIA_TYPE_FORMATTER);
                });

            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            // Success returns nothing and the response body is never read. Only a failure status
            // is acted on.
            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, $"{nameof(CampaignServicesClient)}.{nameof(this.ConfirmSubjectOfferAsync)}()")
                        .ConfigureAwait(false);
            }
        }
    }
}
