/*
 * Renders the Code text as a barcode image through FFImageLoading and rebuilds Source whenever
 * Code or BarcodeFormat changes. Pixel sizes are fixed once, in the constructor, from the main
 * display width. A barcode-specific cache key factory is installed so that cached streams are
 * looked up by its keys. The loading placeholder is cleared.
 */
using System;
using System.Runtime.CompilerServices;
using ZenbeNex.TelreRio.Helpers;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace ZenbeNex.TelreRio.Controls
{
    public class BarcodeCachedImage : CachedImage
    {
        public static readonly BindableProperty CodeProperty =
            BindableProperty.Create(nameof(Code), typeof(string), typeof(BarcodeCachedImage),
                default(string), BindingMode.OneWay);
        
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(BarcodeCachedImage),
                BarcodeFormat.CODE_128, BindingMode.OneWay);

        private readonly int _barcodeWidth;
        private readonly int _barcodeHeight;

        public BarcodeCachedImage()
        {
            CacheKeyFactory = new BarcodeStreamCacheKeyFactory();
            LoadingPlaceholder = null;

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // DeviceDisplay reports Width in pixels, and Convert.ToInt32 rounds it. For example, a
            // width of 1080 gives a barcode of 1080 by 216 (1080 / 5).
            _barcodeWidth = Convert.ToInt32(mainDisplayInfo.Width);
            // Barcode height will be 20% of screen width
            _barcodeHeight = Convert.ToInt32(mainDisplayInfo.Width / 5);
        }

        public string Code
        {
            get => (string)GetValue(CodeProperty);
            set => SetValue(CodeProperty, value);
        }        
        
        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Both properties are read on a change to either one, so setting them in either order
            // ends with an image that matches both.
            if (propertyName == CodeProperty.PropertyName || propertyName == BarcodeFormatProperty.PropertyName)
            {
                var width = _barcodeWidth;
                var height = _barcodeHeight;

                // Make barcode square for QRCodes
                if (BarcodeFormat == BarcodeFormat.QR_CODE)
                {
                    // QR codes use the width for both sides, so the example above becomes 1080 by
                    // 1080.
                    height = width;
                }
                
                // A null, empty or whitespace Code, or a format equal to the enum's default value,
                // clears the image instead of building a source.
                Source =
                    !string.IsNullOrWhiteSpace(Code) && BarcodeFormat != default(BarcodeFormat)
                        ? new BarcodeStreamImageSource(Code, width, height, BarcodeFormat)
                        : null;
            }
            
            base.OnPropertyChanged(propertyName);
        }
    }
}
