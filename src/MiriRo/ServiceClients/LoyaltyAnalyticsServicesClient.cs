/*
 * Records an analytics event, built from an action, a category and an input string, by posting
 * them as a JSON object to the loyalty analytics log endpoint. The request explicitly asks for
 * authentication. A success response is not read, and a failure status throws the exception built
 * from the response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public class LoyaltyAnalyticsServicesClient : BaseServicesClient, ILoyaltyAnalyticsServicesClient
    {
        private const string BASE_PATH = "LoyaltyAnalyticsServices";

        public LoyaltyAnalyticsServicesClient(IServiceClientConfig config) : base(config) { }

        public async Task LogEvent(string action, string category, string input)
        {
            var request = CreateRequestMessage(HttpMethod.Post, $"{BASE_PATH}/log",
                message =>
                {
                    // The property names come from the parameter names, so the body is {action,
                    // category, input}, and null arguments still go in the body as properties.
                    var model = new
                    {
                        action,
                        category,
                        input
                    };
                    message.Content = new ObjectContent(model.GetType(), model, JSON_MEDIA_TYPE_FORMATTER);
                }, requiresAuthentication: true);
            var response = await HttpClient.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw await CreateServiceClientExceptionAsync(response, $"{nameof(LoyaltyAnalyticsServicesClient)}.{nameof(this.LogEvent)}()")
                    .ConfigureAwait(false);
            }
        }
    }
}
