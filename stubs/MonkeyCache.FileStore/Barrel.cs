// Stand-in for MonkeyCache.FileStore's Barrel: one JSON file per key, with its expiry, under <data folder>/<ApplicationId>/.
using System;
using System.IO;
using MiriRo.Stubs;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        private static readonly object _lock = new object();
        private static Barrel _current;

        /// <summary>
        /// Names the cache's folder; set before the first Add, Get or check.
        /// </summary>
        public static string ApplicationId { get; set; }

        public static IBarrel Current => _current ?? (_current = new Barrel());

        /// <summary>
        /// Any key is accepted here, including an empty or blank one, while MonkeyCache rejects a
        /// null, empty or blank key with an ArgumentException.
        /// </summary>
        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry<T> { Key = key, ExpiresAt = DateTime.UtcNow + expireIn, Data = data };
            lock (_lock)
                File.WriteAllText(FilePath(key), JsonConvert.SerializeObject(entry, Formatting.Indented));
        }

        public T Get<T>(string key)
        {
            var entry = Read<Entry<T>>(key);
            return entry is null ? default : entry.Data;
        }

        public bool Exists(string key)
        {
            lock (_lock)
                return File.Exists(FilePath(key));
        }

        public bool IsExpired(string key)
        {
            var entry = Read<Entry>(key);
            return entry is null || entry.ExpiresAt < DateTime.UtcNow;
        }

        public void Empty(params string[] key)
        {
            lock (_lock)
            {
                foreach (var k in key)
                    File.Delete(FilePath(k));
            }
        }

        private static TEntry Read<TEntry>(string key) where TEntry : Entry
        {
            lock (_lock)
            {
                var path = FilePath(key);
                return File.Exists(path) ? JsonConvert.DeserializeObject<TEntry>(File.ReadAllText(path)) : null;
            }
        }

        private static string FilePath(string key)
        {
            var folder = Path.Combine(DataFolder.Path, ApplicationId);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Uri.EscapeDataString(key) + ".json");
        }

        private class Entry
        {
            public string Key { get; set; }

            public DateTime ExpiresAt { get; set; }
        }

        private class Entry<T> : Entry
        {
            public T Data { get; set; }
        }
    }
}
