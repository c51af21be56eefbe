/*
 * Reads questionnaires from one endpoint, with an optional id appended as the last path segment.
 * It unwraps the questionnaires array from the response envelope, and turns any non-success status
 * into the base class's exception.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public class QuestionnaireServicesClient : BaseServicesClient, IQuestionnaireServicesClient
    {
        public QuestionnaireServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task<IEnumerable<QuestionnaireModel>> GetQuestionnairesAsync(int? questionnaireId = null)
        {
            // A null questionnaireId interpolates as an empty string, giving
            // "QuestionnaireServices/questionnaires/" with a trailing slash, while 7 gives
            // "QuestionnaireServices/questionnaires/7".
            var questionnairesMessage = CreateRequestMessage(HttpMethod.Get, $"QuestionnaireServices/questionnaires/{questionnaireId}");
            var response = await HttpClient.SendAsync(questionnairesMessage).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The anonymous contentDefinition only fixes the expected shape, an object with a
                // questionnaires array. Its empty array is a type template, and ?. below returns
                // null if parsing yields no object.
                var questionnaireServicesModel = await ParseAnonymousResponseMessageAsync(response, contentDefinition: new
                {
                    questionnaires = new QuestionnaireModel[0]
                }).ConfigureAwait(false);

                return questionnaireServicesModel?.questionnaires;
            }
            else
            {
                throw await CreateServiceClientExceptionAsync(response, "QuestionnaireServicesClient.GetQuestionnairesAsync()").ConfigureAwait(false);
            }
        }
    }
}
