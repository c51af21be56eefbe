using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// The same colour with the opacity given as the parameter (0 to 1), e.g. a light ripple of a
    /// row's accent colour.
    /// </summary>
    public class ColorOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value is Color c ? c : Color.Default;
            var opacity = System.Convert.ToDouble(parameter ?? 1d, CultureInfo.InvariantCulture);

            return Color.FromRgba(color.R, color.G, color.B, opacity);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
