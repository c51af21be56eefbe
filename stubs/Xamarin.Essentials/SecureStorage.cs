// Stand-in for Xamarin.Essentials' SecureStorage: values kept in securestorage.json in the data folder (not encrypted).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly JsonValueFile _file = new JsonValueFile("securestorage.json");

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(_file.Get<string>(key, null));

        public static Task SetAsync(string key, string value)
        {
            _file.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => _file.Remove(key);
    }
}
