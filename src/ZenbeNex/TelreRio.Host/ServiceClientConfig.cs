using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>
    /// The head's configuration of the REST clients: the backend from the MIRIRO_API_URI setting, the
    /// token the app keeps after sign-in, the member's test view, and the phone's culture, version,
    /// user agent and UUID.
    /// </summary>
    public sealed class ServiceClientConfig : IServiceClientConfig
    {
        private const string UUID_KEY = "device_uuid";

        public static string BaseUri
        {
            get
            {
                var uri = Environment.GetEnvironmentVariable("MIRIRO_API_URI") ?? "http://127.0.0.1:5080/";
                return uri.EndsWith("/") ? uri : uri + "/";
            }
        }

        public string ApiBaseUri => BaseUri;

        public string ApiUsername => null;

        public string ApiPassword => null;

        public string ApiToken => AuthenticationContext.ApiToken;

        public int? ApiLoyaltyId => null;

        public CultureInfo ApiCulture => new CultureInfo("hr-HR");

        public string ApiVersion => AssemblyInfo.Version;

        public bool CaptureApiMessages => false;

        public HttpMessageHandler CreateHttpMessageHandler() => new TestModeHandler();

        public string UserAgent => $"{AssemblyInfo.Product}/{AssemblyInfo.Version} ({Environment.OSVersion})";

        public string UserHostAddress => null;

        public string UUID
        {
            get
            {
                var uuid = Preferences.Get(UUID_KEY, null);
                if (uuid == null)
                {
                    uuid = Guid.NewGuid().ToString();
                    Preferences.Set(UUID_KEY, uuid);
                }
                return uuid;
            }
        }

        /// <summary>Hands the signed-in member's test view preference ("Testni prikaz") on with each request.</summary>
        private sealed class TestModeHandler : DelegatingHandler
        {
            public TestModeHandler() : base(new HttpClientHandler())
            {
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Preferences.Get($"{AppConstants.PREF_APP_TEST_MODE}_m{AuthenticationContext.ApiMemberId}", false))
                    request.Headers.Add("test-mode", "true");
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
