/*
 * Holds what the typed service clients share. The constructor builds one HttpClient from the
 * config's message handler and base address. CreateRequestMessage stamps every request with JSON
 * Accept, the optional client headers and a bearer token. The parse helpers read bodies with a
 * single static JSON formatter that carries a custom date format. On failure,
 * CreateServiceClientExceptionAsync reads the body as an error model and picks an exception type
 * by status. Deserialize reuses the formatter's serializer settings, so error bodies and success
 * bodies handle dates alike.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using MiriRo.ServiceClients.Converters;
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients
{
    /// <summary>
    /// Shared plumbing of the typed clients: one HttpClient per client on the config's handler and
    /// base address, request messages carrying the config's headers, JSON parsing of the bodies and
    /// the mapping of failed responses onto the exceptions in Exceptions/.
    /// </summary>
    public abstract class BaseServicesClient
    {
        /// <summary>
        /// Static and shared by every client. Deserialize casts it back to JsonMediaTypeFormatter
        /// to reuse its settings.
        /// </summary>
        protected static readonly MediaTypeFormatter JSON_MEDIA_TYPE_FORMATTER = CreateJsonMediaTypeFormatter();

        protected readonly IServiceClientConfig Config;

        protected HttpClient HttpClient { get; }

        protected BaseServicesClient(IServiceClientConfig config)
        {
            // A null config fails here, before any HttpClient is built.
            Config = config ?? throw new ArgumentNullException(nameof(config));
            // Relative URLs resolve against BaseAddress, so ApiBaseUri needs a trailing slash.
            // Without one, its last path segment is replaced instead of extended.
            HttpClient = new HttpClient(config.CreateHttpMessageHandler() ?? new HttpClientHandler())
            {
                BaseAddress = new Uri(config.ApiBaseUri)
            };
        }

        private static MediaTypeFormatter CreateJsonMediaTypeFormatter()
        {
            var formatter = new JsonMediaTypeFormatter();
            // Dates in both directions use the day-first, dot-separated pattern with 24-hour time.
            formatter.SerializerSettings.Converters.Add(new DateTimeConverter("dd.MM.yyyy HH:mm:ss"));
            return formatter;
        }

        /// <summary>
        /// includeClientHeaders adds the culture, version, user agent, loyalty id, UUID and host
        /// address of the config; requiresAuthentication adds the member's token.
        /// </summary>
        protected HttpRequestMessage CreateRequestMessage(HttpMethod method, string relativeUrl, Action<HttpRequestMessage> build = null, bool includeClientHeaders = true, bool requiresAuthentication = true)
        {
            var message = new HttpRequestMessage(method, relativeUrl);
            // Every request asks for JSON, whatever the flags are.
            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (includeClientHeaders)
            {
                // Each client header is added only when its config value is set; an empty string
                // counts as unset.
                if (Config.ApiCulture != null) message.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(Config.ApiCulture.Name));
                if (!string.IsNullOrEmpty(Config.ApiVersion)) message.Headers.Add("api-version", Config.ApiVersion);
                // Added without header validation, so the config's user agent string is sent
                // exactly as given.
                if (!string.IsNullOrEmpty(Config.UserAgent)) message.Headers.TryAddWithoutValidation("User-Agent", Config.UserAgent);
                if (Config.ApiLoyaltyId.HasValue) message.Headers.Add("loyaltyId", Config.ApiLoyaltyId.Value.ToString());
                if (!string.IsNullOrEmpty(Config.UUID)) message.Headers.Add("uuid", Config.UUID);
                if (!string.IsNullOrEmpty(Config.UserHostAddress)) message.Headers.Add("X-Forwarded-For", Config.UserHostAddress);
            }

            // With no token, the request goes out with no Authorization header even when
            // authentication is required.
            if (requiresAuthentication && !string.IsNullOrEmpty(Config.ApiToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Config.ApiToken);
            }

            // The callback runs last, so it can add content or change any header set above.
            build?.Invoke(message);
            return message;
        }

        protected async Task<T> ParseResponseMessageAsync<T>(HttpResponseMessage response)
        {
            // No content or 204 gives default(T): null for the model and anonymous types the
            // clients use.
            if (response.Content == null || response.StatusCode == HttpStatusCode.NoContent)
            {
                return default(T);
            }

            // Only the shared JSON formatter is offered for reading the body.
            return await response.Content.ReadAsAsync<T>(new[] { JSON_MEDIA_TYPE_FORMATTER }).ConfigureAwait(false);
        }

        /// <summary>
        /// contentDefinition only gives the anonymous shape that the body is read into.
        /// </summary>
        protected Task<T> ParseAnonymousResponseMessageAsync<T>(HttpResponseMessage response, T contentDefinition)
        {
            // The value of contentDefinition is never read; it exists only so T can be an
            // anonymous type.
            return ParseResponseMessageAsync<T>(response);
        }

        protected Task<Exception> CreateServiceClientExceptionAsync(HttpResponseMessage response, string functionName)
        {
            // Passing ErrorModel as TError sends a 400 down the general ErrorModel path, not the
            // typed bad-request one.
            return CreateServiceClientExceptionAsync<ErrorModel>(response, functionName);
        }

        /// <summary>
        /// 401 and 403 become their own exceptions; a 400 carries the body as TError; every other
        /// failure carries the body as an ErrorModel, with the status as its code when the body
        /// has none.
        /// </summary>
        protected async Task<Exception> CreateServiceClientExceptionAsync<TError>(HttpResponseMessage response, string functionName) where TError : new()
        {
            // The body is read once as a string, so both deserialization paths below can use it.
            var body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // For example, "AccountServicesClient.GetAccountAsync() failed with 404 Not Found".
            var message = $"{functionName} failed with {(int)response.StatusCode} {response.ReasonPhrase}";

            if (response.StatusCode == HttpStatusCode.BadRequest && typeof(TError) != typeof(ErrorModel))
            {
                // An empty or non-JSON body still yields a fresh TError, so the exception always
                // carries an error object.
                return new ServiceClientBadRequestException<TError>(message, Deserialize<TError>(body) ?? new TError());
            }

            var error = Deserialize<ErrorModel>(body) ?? new ErrorModel();
            // For example, a body without a code on a 500 gets the code "500 Internal Server
            // Error".
            if (string.IsNullOrEmpty(error.code)) error.code = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            if (string.IsNullOrEmpty(error.message)) error.message = message;

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new ServiceClientUnauthorizedException(message, error);
                case HttpStatusCode.Forbidden:
                    return new ServiceClientForbiddenException(message, error);
                default:
                    return new ServiceClientErrorMessageException(message, error);
            }
        }

        /// <summary>
        /// Returns default(T) rather than throwing for a blank body or malformed JSON, which lets
        /// callers fall back to a new model.
        /// </summary>
        private static T Deserialize<T>(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return default(T);
            try
            {
                // A serializer made from the formatter's settings, so error bodies read dates in
                // the same format.
                var serializer = Newtonsoft.Json.JsonSerializer.Create(((JsonMediaTypeFormatter)JSON_MEDIA_TYPE_FORMATTER).SerializerSettings);
                using (var reader = new System.IO.StringReader(body))
                {
                    return (T)serializer.Deserialize(reader, typeof(T));
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return default(T);
            }
        }
    }
}
