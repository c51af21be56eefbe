/*
 * Tests the REST clients against a real local HTTP endpoint instead of the app harness.
 * TestServiceClientConfig supplies the settings the client reads, and Serve starts a listener that
 * answers exactly one request. Each test starts Serve first, then makes the client call, and only
 * then awaits the captured request, so both the parsed response and the headers sent can be
 * checked.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    /// <summary>The clients' configuration in the tests that call the REST clients directly.</summary>
    sealed class TestServiceClientConfig : IServiceClientConfig
    {
        /// <summary>
        /// Set per test to the URI returned by Serve; the fixed values below are the ones the
        /// header assertions expect.
        /// </summary>
        public string ApiBaseUri { get; set; }
        public string ApiUsername => null;
        public string ApiPassword => null;
        public string ApiToken { get; set; }
        public int? ApiLoyaltyId => null;
        public CultureInfo ApiCulture => new CultureInfo("hr-HR");
        public string ApiVersion => "5.0";
        public bool CaptureApiMessages => false;
        /// <summary>
        /// Returns a new handler on each call.
        /// </summary>
        public HttpMessageHandler CreateHttpMessageHandler() => new HttpClientHandler();
        public string UserAgent => "tests";
        public string UserHostAddress => null;
        public string UUID => "uuid-1";
    }

    public class ServiceClientsTests
    {
        /// <summary>Answers one request with the given status and body, and hands back what it received.</summary>
        static (string baseUri, Task<HttpListenerRequest> request) Serve(int status, string body)
        {
            // Binding to port 0 makes the operating system pick a free port. The listener is
            // stopped right away so that HttpListener can claim the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            // Serves only the first request. The listener is then stopped, so a second call would
            // find nothing listening.
            var request = Task.Run(async () =>
            {
                var context = await http.GetContextAsync();
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
                http.Stop();
                return context.Request;
            });
            return ($"http://127.0.0.1:{port}/", request);
        }

        [Fact]
        public async Task A_success_body_is_parsed_and_the_token_and_client_headers_are_sent()
        {
            // The JSON keys match the lower-case members that the asserts read back.
            var (uri, received) = Serve(200, "{\"memberId\":7,\"name\":\"Ana\"}");
            var client = new MemberServicesClient(new TestServiceClientConfig { ApiBaseUri = uri, ApiToken = "t-1" });

            var member = await client.GetMemberBasicDataAsync(7);

            Assert.Equal(7, member.memberId);
            Assert.Equal("Ana", member.name);
            // Awaited after the client call has returned, because the task only finishes once the
            // response has been written.
            var request = await received;
            Assert.Equal("/MemberServices/members/7/basic", request.Url.AbsolutePath);
            // The configured ApiToken is sent with the "Bearer " prefix, and the culture and UUID
            // come from TestServiceClientConfig.
            Assert.Equal("Bearer t-1", request.Headers["Authorization"]);
            Assert.Equal("hr-HR", request.Headers["Accept-Language"]);
            Assert.Equal("uuid-1", request.Headers["uuid"]);
        }
    }
}
