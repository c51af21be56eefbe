/*
 * Reads code lists, optionally narrowed by a code list id, and the list of partner actions.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface ICodeServicesClient
    {
        Task<IEnumerable<CodeListModel>> GetCodesAsync(int? codeListId = null);
        Task<IEnumerable<PartnerActionModel>> GetPartnerActions();
    }
}
