/*
 * Reads questionnaires, optionally narrowed to a single questionnaire id.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IQuestionnaireServicesClient
    {
        Task<IEnumerable<QuestionnaireModel>> GetQuestionnairesAsync(int? questionnaireId = null);
    }
}
