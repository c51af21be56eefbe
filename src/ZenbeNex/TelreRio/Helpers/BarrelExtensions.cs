using System;
using MonkeyCache;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class BarrelExtensions
    {
        /// <summary>
        /// Like Get, but a missing entry or one that no longer reads as T gives default instead of
        /// an exception, so callers fall back to fetching the data again.
        /// </summary>
        public static T TryGet<T>(this IBarrel barrel, string key)
        {
            try
            {
                return barrel.Get<T>(key);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex);
                return default;
            }
        }
    }
}
