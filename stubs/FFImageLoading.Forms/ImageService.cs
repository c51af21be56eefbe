// Stand-in for FFImageLoading's ImageService, its disk cache, StreamExtensions and PreserveAttribute.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading
{
    public class ImageService
    {
        private static readonly Lazy<ImageService> _instance = new Lazy<ImageService>(() => new ImageService());

        public static ImageService Instance => _instance.Value;

        public Configuration Config { get; } = new Configuration();
    }

    public class Configuration
    {
        public IDiskCache DiskCache { get; set; } = new SimpleDiskCache();
    }

    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its current position to the end.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    /// <summary>
    /// Keeps a member from the linker; nothing links here.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace FFImageLoading.Cache
{
    public interface IDiskCache
    {
        Task<Stream> TryGetStreamAsync(string key);

        Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration, Action writeFinished = null);
    }

    /// <summary>
    /// One file per key under ImageCache in the data folder (MIRIRO_DATA_DIR, else MiriRo under
    /// the local application data). Each file starts with its expiry time (UTC ticks).
    /// </summary>
    public class SimpleDiskCache : IDiskCache
    {
        private static string Folder => Path.Combine(MiriRo.Stubs.DataFolder.Path, "ImageCache");

        /// <summary>
        /// The cached bytes, or null when the key is missing or expired.
        /// </summary>
        public Task<Stream> TryGetStreamAsync(string key)
        {
            var bytes = Read(key);
            Stream stream = bytes == null ? null : new MemoryStream(bytes, 8, bytes.Length - 8);

            return Task.FromResult(stream);
        }

        /// <summary>
        /// Saves the bytes for the duration unless an unexpired copy exists.
        /// </summary>
        public Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration, Action writeFinished = null)
        {
            if (Read(key) == null)
            {
                Directory.CreateDirectory(Folder);

                var expiry = BitConverter.GetBytes((DateTime.UtcNow + duration).Ticks);
                using (var file = File.Create(PathOf(key)))
                {
                    file.Write(expiry, 0, expiry.Length);
                    file.Write(bytes, 0, bytes.Length);
                }
            }

            writeFinished?.Invoke();

            return Task.CompletedTask;
        }

        private static byte[] Read(string key)
        {
            var path = PathOf(key);
            if (!File.Exists(path))
                return null;

            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < 8 || new DateTime(BitConverter.ToInt64(bytes, 0), DateTimeKind.Utc) <= DateTime.UtcNow)
                return null;

            return bytes;
        }

        private static string PathOf(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Folder, BitConverter.ToString(hash).Replace("-", "") + ".bin");
            }
        }
    }
}
