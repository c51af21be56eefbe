// Stand-in for ZXing.Net.Mobile.Forms' ZXingBarcodeImageView: an Image drawn with ZXing.Net's writer as a BMP.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Shows BarcodeValue as a BarcodeFormat barcode; an empty value shows nothing.
    /// </summary>
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView),
                BarcodeFormat.QR_CODE, propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Draw());

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView),
                propertyChanged: (bindable, oldValue, newValue) => ((ZXingBarcodeImageView)bindable).Draw());

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        private void Draw()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Source = null;
                return;
            }

            var twoDimensional = BarcodeFormat == BarcodeFormat.QR_CODE || BarcodeFormat == BarcodeFormat.DATA_MATRIX
                || BarcodeFormat == BarcodeFormat.AZTEC || BarcodeFormat == BarcodeFormat.PDF_417;
            // The size is fixed here at 300 wide, and 300 high for the 2D formats or 100 for the
            // others. The library's view takes its width, height and margin from BarcodeOptions,
            // which this stub does not have.
            var matrix = new MultiFormatWriter().encode(BarcodeValue, BarcodeFormat, 300, twoDimensional ? 300 : 100);
            var bytes = ToBitmap(matrix);

            // The result is an in-memory BMP set as Source, whereas the library's view draws
            // through platform renderers.
            Source = ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        /// <summary>
        /// A 24-bit BMP of the matrix: set bits black, the rest white.
        /// </summary>
        private static byte[] ToBitmap(BitMatrix matrix)
        {
            int width = matrix.Width, height = matrix.Height;
            int stride = (width * 3 + 3) / 4 * 4;
            int size = 54 + stride * height;

            using (var memory = new MemoryStream(size))
            using (var writer = new BinaryWriter(memory))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(size);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(stride * height);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);

                // Rows run bottom-up, each padded to four bytes.
                var row = new byte[stride];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = matrix[x, y] ? (byte)0 : (byte)255;
                    }

                    writer.Write(row);
                }

                writer.Flush();
                return memory.ToArray();
            }
        }
    }
}
