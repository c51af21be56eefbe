/*
 * Supplies the settings a service client needs: base address, credentials or token, loyalty id,
 * culture, API version, whether to capture messages, and identity values for the calling device
 * and user.
 */
using System.Globalization;
using System.Net.Http;

namespace MiriRo.ServiceClients
{
    public interface IServiceClientConfig
    {
        string ApiBaseUri { get; }
        string ApiUsername { get; }
        string ApiPassword { get; }
        string ApiToken { get; }
        int? ApiLoyaltyId { get; }
        CultureInfo ApiCulture { get; }
        string ApiVersion { get; }
        bool CaptureApiMessages { get; }

        /// <summary>
        /// Lets the host build the HTTP handler, for example to add platform-specific behavior.
        /// </summary>
        HttpMessageHandler CreateHttpMessageHandler();

        string UserAgent { get; }
        string UserHostAddress { get; }
        string UUID { get; }
    }
}
