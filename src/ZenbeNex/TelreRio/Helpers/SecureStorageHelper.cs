using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Synchronous access to the platform's secure storage, for callers that cannot await.
    /// </summary>
    public static class SecureStorageHelper
    {
        public static void Set(string key, string value)
        {
            // Run off the calling thread, so waiting cannot block the platform call itself.
            Task.Run(() => SecureStorage.SetAsync(key, value)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public static string Get(string key)
        {
            return Task.Run(() => SecureStorage.GetAsync(key)).GetAwaiter().GetResult();
        }
    }
}
