/*
 * Reads lookup data from the code service: code lists, optionally narrowed to one list, and
 * partner actions. Each call is a GET whose success body is parsed into an object wrapping an
 * array, returned as null if the parse gives null. A failure status throws the exception built by
 * CreateServiceClientExceptionAsync.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    public class CodeServicesClient : BaseServicesClient, ICodeServicesClient
    {
        public CodeServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task<IEnumerable<CodeListModel>> GetCodesAsync(int? codeListId = null)
        {
            // A null id interpolates as an empty string, giving "CodeServices/codes/" with a
            // trailing slash, while 3 gives "CodeServices/codes/3".
            var request = CreateRequestMessage(HttpMethod.Get, $"CodeServices/codes/{codeListId}");
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var result = await ParseAnonymousResponseMessageAsync(response, new { codeLists = new CodeListModel[] { } })
                    .ConfigureAwait(false);
                return result?.codeLists;
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CodeServicesClient)}.{nameof(this.GetCodesAsync)}()")
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<PartnerActionModel>> GetPartnerActions()
        {
            var request = CreateRequestMessage(HttpMethod.Get, "CodeServices/partnerActions");
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The service is expected to wrap the list in a partnerActions property. Only that
                // array is returned.
                var result = await ParseAnonymousResponseMessageAsync(response, new { partnerActions = new PartnerActionModel[] { } })
                    .ConfigureAwait(false);
                
                return result?.partnerActions;
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(CodeServicesClient)}.{nameof(this.GetPartnerActions)}()")
                .ConfigureAwait(false);
        }
    }
}
