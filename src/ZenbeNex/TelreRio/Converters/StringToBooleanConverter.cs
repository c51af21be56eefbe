using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// A questionnaire answer of "1" (or "true") shows as checked; back, checked is "1" and
    /// unchecked no answer, so a required check box must be checked (the questionnaire sends it
    /// as "0").
    /// </summary>
    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return text == "1" || bool.TrueString.Equals(text, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? "1" : null;
        }
    }
}
