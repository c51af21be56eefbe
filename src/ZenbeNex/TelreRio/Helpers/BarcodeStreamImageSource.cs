/*
 * Provides Xamarin.Forms image sources that render a barcode for a code at a given size and
 * format. Rendered images are kept in FFImageLoading's disk cache for ten days.
 * BarcodeStreamCacheKeyFactory gives FFImageLoading the same key, so identical barcodes are reused
 * instead of being regenerated.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Forms;
using Xamarin.Forms;
using ZXing;

namespace ZenbeNex.TelreRio.Helpers
{
    public class BarcodeStreamImageSource : StreamImageSource
    {
        private readonly string _code;

        private readonly int _width, _height;

        private readonly BarcodeFormat _barcodeFormat;

        private readonly Services.IBarcodeStreamService _barcodeStreamService;

        public BarcodeStreamImageSource(string code, int width, int height, BarcodeFormat barcodeFormat = BarcodeFormat.CODE_128)
        {
            _code = code;
            _width = width;
            _height = height;
            _barcodeFormat = barcodeFormat;

            _barcodeStreamService = DependencyService.Get<Services.IBarcodeStreamService>();

            // The stream delegate ignores the cancellation token, and every request goes through
            // the cache lookup in CreateBarcode.
            Stream = (token) => CreateBarcode();
        }

        /// <summary>
        /// Combines all inputs that change the image, so different sizes or formats of one code are
        /// cached separately. For example, code 123 as CODE_128 at 300 by 100 gives the key
        /// "123_CODE_128_300_100".
        /// </summary>
        public string Key => $"{_code}_{_barcodeFormat}_{_width}_{_height}";

        private async Task<System.IO.Stream> CreateBarcode()
        {
            System.IO.Stream cache = await ImageService.Instance.Config.DiskCache.TryGetStreamAsync(Key);

            System.IO.Stream stream;

            if (cache == null)
            {
                stream = _barcodeStreamService.CreateStream(_code, _width, _height, _barcodeFormat);

                // Reading the bytes for the cache advances the stream, so a new stream over the
                // same bytes is handed back.
                var bytes = FFImageLoading.StreamExtensions.ToByteArray(stream);
                // The write is only queued, so a request arriving right after this one may miss
                // the cache and render the barcode again.
                await ImageService.Instance.Config.DiskCache.AddToSavingQueueIfNotExistsAsync(Key, bytes, TimeSpan.FromDays(10), null);
                stream = new System.IO.MemoryStream(bytes);
            }
            else
            {
                stream = cache;
            }

            return stream;
        }
    }

    public class BarcodeStreamCacheKeyFactory : ICacheKeyFactory
    {
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            // Returns null for any other image source.
            return (imageSource as BarcodeStreamImageSource)?.Key;
        }
    }
}
