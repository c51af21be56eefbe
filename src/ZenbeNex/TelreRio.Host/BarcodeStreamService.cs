/*
 * Renders a barcode into an uncompressed 24-bit BMP held in memory. ZXing's MultiFormatWriter
 * encodes the text with a zero margin at the requested size. The header fields are then written
 * little-endian by BinaryWriter, followed by the pixel rows bottom-up, black for set modules and
 * white otherwise. The stream is rewound before it is returned, so the caller reads it from the
 * first byte.
 */
using System.IO;
using ZXing;
using ZXing.Common;
using ZenbeNex.TelreRio.Services;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>
    /// Draws a barcode with ZXing.Net as a 24-bit BMP image of the asked size.
    /// </summary>
    public sealed class BarcodeStreamService : IBarcodeStreamService
    {
        public Stream CreateStream(string code, int width, int height, BarcodeFormat barcodeFormat = BarcodeFormat.CODE_128)
        {
            var matrix = new MultiFormatWriter().encode(code, barcodeFormat, width, height,
                new System.Collections.Generic.Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } });
            // Each row is padded to a multiple of 4 bytes. For example, 101 pixels × 3 = 303
            // bytes, and (303 + 3) / 4 × 4 = 306.
            int stride = (matrix.Width * 3 + 3) / 4 * 4;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(new[] { (byte)'B', (byte)'M' });
            // File size: the 54-byte header is 14 bytes of file header plus 40 of info header,
            // followed by the padded rows.
            writer.Write(54 + stride * matrix.Height);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(matrix.Width);
            writer.Write(matrix.Height);
            writer.Write((short)1);
            writer.Write((short)24);
            // Compression, image size, resolutions and colour counts, all zero: uncompressed with
            // no palette.
            writer.Write(new byte[24]);
            // The buffer is reused for every row; its padding bytes are never written, so they
            // stay zero.
            var row = new byte[stride];
            // A positive height means bottom-up storage, so the last matrix row is written first.
            for (int y = matrix.Height - 1; y >= 0; y--)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    // All three channels get the same value, giving pure black (0) or white (255).
                    row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = matrix[x, y] ? (byte)0 : (byte)255;
                }
                writer.Write(row);
            }
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
