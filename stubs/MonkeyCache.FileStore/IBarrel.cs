// Stand-in for MonkeyCache's IBarrel: the cache members the app calls.
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        /// <summary>
        /// Stores the data under the key, replacing what was there, to expire after expireIn.
        /// </summary>
        void Add<T>(string key, T data, TimeSpan expireIn);

        /// <summary>
        /// The data stored under the key, expired or not; default when there is none.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Whether anything is stored under the key, expired or not.
        /// </summary>
        bool Exists(string key);

        /// <summary>
        /// True when the entry's expiry has passed or there is no entry.
        /// </summary>
        bool IsExpired(string key);

        /// <summary>
        /// Removes the entries under the keys.
        /// </summary>
        void Empty(params string[] key);
    }
}
