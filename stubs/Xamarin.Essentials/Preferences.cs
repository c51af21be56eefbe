// Stand-in for Xamarin.Essentials' Preferences: values kept in preferences.json in the data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly JsonValueFile _file = new JsonValueFile("preferences.json");

        public static string Get(string key, string defaultValue) => _file.Get(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => _file.Get(key, defaultValue);

        public static int Get(string key, int defaultValue) => _file.Get(key, defaultValue);

        public static long Get(string key, long defaultValue) => _file.Get(key, defaultValue);

        /// <summary>
        /// Null is kept as JSON null, which Get reads as the default; Xamarin.Essentials removes
        /// the key instead.
        /// </summary>
        public static void Set(string key, string value) => _file.Set(key, value);

        public static void Set(string key, bool value) => _file.Set(key, value);

        public static void Set(string key, int value) => _file.Set(key, value);

        public static void Set(string key, long value) => _file.Set(key, value);

        public static void Remove(string key) => _file.Remove(key);
    }
}
