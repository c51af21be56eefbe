using MonkeyCache;
using MonkeyCache.FileStore;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Stores
{
    /// <summary>
    /// Base of the stores that keep server data in the barrel cache.
    /// </summary>
    public abstract class BaseStore
    {
        protected readonly IBarrel _barrelContext = Barrel.Current;

        /// <summary>
        /// Member data is cached per member, so a member signing in on the same phone never reads
        /// another member's entries.
        /// </summary>
        protected string CreateCacheKey(string key)
        {
            return $"{key}-{AuthenticationContext.ApiMemberId}";
        }

        /// <summary>
        /// True when the entry is missing or expired and the server can be reached.
        /// </summary>
        protected bool ShouldTryOnline(string cacheKey)
        {
            return (!_barrelContext.Exists(cacheKey) || _barrelContext.IsExpired(cacheKey)) && CanTryOnline();
        }

        protected bool CanTryOnline()
        {
            return ConnectivityHelper.HasInternetAccess;
        }
    }
}
