/*
 * Sends club membership commands, activate, change and deactivate, and reads a member's
 * questionnaire answers from the club service. Each call builds a request through
 * CreateRequestMessage, sends it on the shared HttpClient and throws the exception that
 * CreateServiceClientExceptionAsync builds when the status is not a success. Activate and change
 * post a typed model as JSON and pass ChangeValidationErrorModel as the type argument when
 * building their exception. Deactivate sends a form-encoded PUT, and the answers call parses an
 * object wrapping an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    public class ClubServicesClient : BaseServicesClient, IClubServicesClient
    {
        public ClubServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task ActivateMembershipAsync(ActivateClubRequestModel model)
        {
            // A null model is rejected before any request is built, so nothing is sent.
            if (model == null)
            {
                throw new ArgumentNullException($"Argument '{nameof(model)}' cannot be null");
            }

            var request = CreateRequestMessage(HttpMethod.Post,
                $"ClubServices/clubs/activate",
                message =>
                {
                    message.Content = new ObjectContent<ActivateClubRequestModel>(model, JSON_MEDIA_TYPE_FORMATTER);
                });
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Unlike the other calls, this one passes ChangeValidationErrorModel as the type
                // argument when the failure exception is built.
                throw await CreateServiceClientExceptionAsync<ChangeValidationErrorModel>(response, $"{nameof(ClubServicesClient)}.{nameof(this.ActivateMembershipAsync)}()")
                    .ConfigureAwait(false);
            }
        }

        public async Task ChangeMembershipAsync(ChangeClubRequestModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException($"Argument '{nameof(model)}' cannot be null");
            }

            var request = CreateRequestMessage(HttpMethod.Post,
                $"ClubServices/clubs",
                message =>
                {
                    message.Content = new ObjectContent<ChangeClubRequestModel>(model, JSON_MEDIA_TYPE_FORMATTER);
                });
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync<ChangeValidationErrorModel>(response, $"{nameof(ClubServicesClient)}.{nameof(this.ChangeMembershipAsync)}()")
                    .ConfigureAwait(false);
            }
        }

        public async Task DeactivateMembershipAsync(
            int clubId, long memberId, int? subjectLevelId = null, bool forceDeactivate = false, DateTime? validTo = null)
        {
            var request = CreateRequestMessage(HttpMethod.Put, $"ClubServices/clubs/deactivate",
                message =>
                {
                    // Form fields are strings. bool.ToString() gives "True" or "False", not "1" or
                    // "0" as the favorite call elsewhere uses.
                    var dict = new Dictionary<string, string>
                    {
                        {"clubId", clubId.ToString()},
                        {"memberId", memberId.ToString()},
                        {"forceDeactivate", forceDeactivate.ToString()}
                    };
                    // Optional fields are added only when set, so the form omits them rather than
                    // sending empty values.
                    if (subjectLevelId != null) dict.Add("subjectLevelId", subjectLevelId.ToString());
                    // The value is day.month.year with 24-hour time. In a custom .NET format, ':'
                    // is replaced by the current culture's time separator.
                    if (validTo != null) dict.Add("validTo", validTo.Value.ToString("dd.MM.yyyy HH:mm:ss"));
                    message.Content = new FormUrlEncodedContent(dict);
                });
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, $"{nameof(ClubServicesClient)}.{nameof(this.DeactivateMembershipAsync)}()")
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get the answers for each club questionnaire
        /// </summary>
        /// <param name="clubId"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<ApplicationFormAnswerModel>> GetAnswersAsync(int clubId, long memberId)
        {
            const string separator = "&";
            // For memberId 123 and clubId 5, the request path becomes
            // "ClubServices/clubs/answers/5?inMemberId=123". The Where never filters, because a
            // long always formats to a non-empty string.
            var paramsRaw = new Dictionary<string, string>
            {
                { "inMemberId", memberId.ToString() },
            }.Where(x => !string.IsNullOrEmpty(x.Value));
            var parametersString = string.Join(separator, paramsRaw.Select(x => $"{x.Key}={x.Value}"));

            var request = CreateRequestMessage(HttpMethod.Get, $"ClubServices/clubs/answers/{clubId}?{parametersString}");
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var answersModel = await ParseAnonymousResponseMessageAsync(response,
                    new { applicationFormAnswers = new ApplicationFormAnswerModel[] { } })
                    .ConfigureAwait(false);

                // Returns null, not an empty sequence, when the parsed wrapper is null.
                return answersModel?.applicationFormAnswers;
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(ClubServicesClient)}.{nameof(this.GetAnswersAsync)}()")
                .ConfigureAwait(false);
        }
    }
}
