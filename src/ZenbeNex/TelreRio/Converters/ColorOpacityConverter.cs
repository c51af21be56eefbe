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
            // SavingsView.PartnerSavingTemplate passes a row's colour as its hex string.
            var color = value is Color c ? c : value is string hex && hex.Length > 0 ? Color.FromHex(hex) : Color.Default;
            var opacity = System.Convert.ToDouble(parameter ?? 1d, CultureInfo.InvariantCulture);

            return Color.FromRgba(color.R, color.G, color.B, opacity);
        }

        /// <summary>
        /// The ripple colour it feeds binds two-way by default; nothing is written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
