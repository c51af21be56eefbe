using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// True when the bound number is at least the number given as the parameter, e.g. a list
    /// count of at least 1.
    /// </summary>
    public class GreaterThanOrEqualConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) >= System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
