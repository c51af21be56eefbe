/*
 * Adds extension methods to HttpClient: blocking versions of its async calls, and overloads for
 * requests with no body, form bodies and JSON bodies. The blocking versions read Task.Result, so
 * they hold the calling thread until the response arrives, and failures come out wrapped in an
 * AggregateException. The no-body overloads send an empty StringContent. The dictionary overloads
 * forward to the key/value sequence overloads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public static class HttpClientExtensions
    {
        public static HttpResponseMessage Get(this HttpClient httpClient, string requestUri)
        {
            return httpClient.GetAsync(requestUri).Result;
        }

        /// <summary>
        /// StringContent over an empty string still sets a text/plain content type, so the request
        /// carries an empty typed body rather than no content.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(this HttpClient httpClient, string requestUri)
        {
            return httpClient.PostAsync(requestUri, new StringContent(string.Empty));
        }

        public static HttpResponseMessage Post(this HttpClient httpClient, string requestUri, HttpContent content)
        {
            return httpClient.PostAsync(requestUri, content).Result;
        }

        public static HttpResponseMessage Post(this HttpClient httpClient, string requestUri)
        {
            // This binds to the empty-body PostAsync extension above rather than to HttpClient's
            // own PostAsync, which needs content.
            return httpClient.PostAsync(requestUri).Result;
        }

        public static HttpResponseMessage PostAsForm(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> content)
        {
            return httpClient.PostAsync(requestUri, new FormUrlEncodedContent(content)).Result;
        }

        public static HttpResponseMessage PostAsForm(this HttpClient httpClient, string requestUri, IDictionary<string, string> content)
        {
            // AsEnumerable changes the static type to a key/value sequence, so this call binds to
            // the other overload instead of calling itself forever.
            return httpClient.PostAsForm(requestUri, content.AsEnumerable());
        }

        public static Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient httpClient, string requestUri, T value, MediaTypeFormatter formatter)
        {
            // The generic ObjectContent serializes the value as T using the formatter the caller
            // supplies.
            return httpClient.PostAsync(requestUri, new ObjectContent<T>(value, formatter));
        }

        public static HttpResponseMessage PostAsJson<T>(this HttpClient httpClient, string requestUri, T value)
        {
            // This class has no two-argument PostAsJsonAsync, so the call binds to another
            // extension in scope, and the formatter is chosen there.
            return httpClient.PostAsJsonAsync(requestUri, value).Result;
        }

        public static HttpResponseMessage PostAsJson<T>(this HttpClient httpClient, string requestUri, T value, MediaTypeFormatter formatter)
        {
            return httpClient.PostAsJsonAsync(requestUri, value, formatter).Result;
        }

        public static Task<HttpResponseMessage> PutAsync(this HttpClient httpClient, string requestUri)
        {
            return httpClient.PutAsync(requestUri, new StringContent(string.Empty));
        }

        public static HttpResponseMessage Put(this HttpClient httpClient, string requestUri, HttpContent content)
        {
            return httpClient.PutAsync(requestUri, content).Result;
        }

        public static HttpResponseMessage Put(this HttpClient httpClient, string requestUri)
        {
            return httpClient.PutAsync(requestUri).Result;
        }

        public static HttpResponseMessage PutAsForm(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> content)
        {
            return httpClient.PutAsync(requestUri, new FormUrlEncodedContent(content)).Result;
        }

        public static HttpResponseMessage PutAsForm(this HttpClient httpClient, string requestUri, IDictionary<string, string> content)
        {
            // Forwards through AsEnumerable for the same reason as PostAsForm, to reach the
            // sequence overload.
            return httpClient.PutAsForm(requestUri, content.AsEnumerable());
        }

        public static Task<HttpResponseMessage> PutAsJsonAsync<T>(this HttpClient httpClient, string requestUri, T value, MediaTypeFormatter formatter)
        {
            return httpClient.PutAsync(requestUri, new ObjectContent<T>(value, formatter));
        }

        public static HttpResponseMessage PutAsJson<T>(this HttpClient httpClient, string requestUri, T value)
        {
            // Like PostAsJson, this binds to a two-argument PutAsJsonAsync from outside this
            // class.
            return httpClient.PutAsJsonAsync(requestUri, value).Result;
        }

        public static HttpResponseMessage PutAsJson<T>(this HttpClient httpClient, string requestUri, T value, MediaTypeFormatter formatter)
        {
            return httpClient.PutAsJsonAsync(requestUri, value, formatter).Result;
        }

        public static HttpResponseMessage Delete(this HttpClient httpClient, string requestUri)
        {
            return httpClient.DeleteAsync(requestUri).Result;
        }
    }
}
