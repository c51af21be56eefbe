using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenbeNex.TelreRio.Services
{
    /// <summary>
    /// Used to debug ServiceClient messages.
    /// </summary>
    public class ServiceClientMessageHandler : DelegatingHandler
    {
        /// <summary>
        /// Sends through a fresh HttpClientHandler, so this handler is always the last in its
        /// pipeline and cannot wrap another handler.
        /// </summary>
        public ServiceClientMessageHandler()
            : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var stringBuilder = new StringBuilder();
            var messageCapture = new ServiceClientMessageCapture();

            try
            {
                // Request line, headers and body are joined into one text block that becomes
                // OutgoingData.
                stringBuilder.AppendLine($"{request.Method} {request.RequestUri}");
                stringBuilder.AppendLine($"{request.Headers}");

                if (request.Content != null)
                {
                    // Reading the body here buffers request content before it is sent.
                    var content = await request.Content.ReadAsStringAsync().ConfigureAwait(false);

                    stringBuilder.AppendLine(content);
                }

                messageCapture.OutgoingData = stringBuilder.ToString();
                messageCapture.OutgoingStamp = DateTime.Now;

                // The outgoing stamp is taken before the call and the incoming stamp after it, so
                // their difference covers the whole round trip.
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

                messageCapture.IncommingStamp = DateTime.Now;

                // The same builder is reused for the response, so it must be cleared first or the
                // request text would lead the response text.
                stringBuilder.Clear();
                stringBuilder.AppendLine($"{(int)response.StatusCode} {response.ReasonPhrase}");
                stringBuilder.AppendLine($"{response.Headers}");

                if (response.Content != null)
                {
                    // Reading the response body here buffers it; callers can still read it
                    // afterwards from the buffered content.
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    stringBuilder.AppendLine(content);
                }

                messageCapture.IncommingData = stringBuilder.ToString();

                return response;
            }
            catch (Exception e)
            {
                // The exception is recorded and then rethrown unchanged, so callers still see the
                // failure; the stamps that were set stay as they were.
                messageCapture.Exception = e;
                throw;
            }
        }
    }

    /// <summary>
    /// Captured service client message data.
    /// </summary>
    public class ServiceClientMessageCapture
    {
        /// <summary>
        /// Time stamp of an outgoing (request) message.
        /// </summary>
        public DateTime? OutgoingStamp { get; set; }

        /// <summary>
        /// Output message data. Includes requested uri, method and headers.
        /// </summary>
        public string OutgoingData { get; set; }

        /// <summary>
        /// Time stamp of an incomming (response) message.
        /// </summary>
        public DateTime? IncommingStamp { get; set; }

        /// <summary>
        /// Incoming message data. Includes http status, reason phrase and headers.
        /// </summary>
        public string IncommingData { get; set; }

        /// <summary>
        /// Set only when sending or reading a body throws.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
