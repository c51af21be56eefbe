/*
 * Fetches the configuration parameters as key/value models with one GET under the ConfigServices
 * path. It unwraps the configParams array from the success body, or throws the exception built
 * from the failed response.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    public class ConfigServicesClient : BaseServicesClient, IConfigServicesClient
    {
        private const string BASE_PATH = "ConfigServices";

        public ConfigServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task<IEnumerable<KeyValueModel>> GetConfigurationParameters()
        {
            var request = CreateRequestMessage(HttpMethod.Get, $"{BASE_PATH}/config");
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var result = await ParseAnonymousResponseMessageAsync(response, new { configParams = new KeyValueModel[] { } })
                    .ConfigureAwait(false);
                // If the parsed wrapper is null the caller receives null, not an empty sequence.
                return result?.configParams;
            }

            throw await CreateServiceClientExceptionAsync(response, $"{nameof(ConfigServicesClient)}.{nameof(this.GetConfigurationParameters)}()")
                .ConfigureAwait(false);
        }
    }
}
