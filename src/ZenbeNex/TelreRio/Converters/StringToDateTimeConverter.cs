using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// A date answer as a nullable date. Answers come as "dd.MM.yyyy" or in any form DateTime
    /// parses; a picked date goes back as "yyyy-MM-dd", which parses in every culture.
    /// </summary>
    public class StringToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            if (DateTime.TryParseExact(text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || DateTime.TryParse(text, culture, DateTimeStyles.None, out date))
            {
                return (DateTime?)date;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
        }
    }
}
