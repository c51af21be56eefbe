using System.IO;
using ZXing;

namespace ZenbeNex.TelreRio.Services
{
    /// <summary>
    /// Produces a barcode stream for a code at the given width and height, with ZXing's CODE_128 as
    /// the default format.
    /// </summary>
    public interface IBarcodeStreamService
    {
        Stream CreateStream(string code, int width, int height, BarcodeFormat barcodeFormat = BarcodeFormat.CODE_128);
    }
}
