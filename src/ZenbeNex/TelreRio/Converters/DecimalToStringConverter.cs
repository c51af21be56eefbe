using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// An amount as text with two decimals; text that is not a number goes back as 0.
    /// </summary>
    public class DecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal amount ? amount.ToString("F2", culture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return decimal.TryParse(value as string, NumberStyles.Number, culture, out var amount) ? amount : 0m;
        }
    }
}
