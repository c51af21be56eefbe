using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Converters
{
    /// <summary>
    /// Applies the rule given as the parameter, an operator and a number such as "*100", to the
    /// bound number. For a grid row or column the result is a size in units.
    /// </summary>
    public class RuleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture);
            var rule = (parameter as string)?.Trim();

            if (!string.IsNullOrEmpty(rule) && double.TryParse(rule.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var operand))
            {
                switch (rule[0])
                {
                    case '*': number *= operand; break;
                    case '/': number /= operand; break;
                    case '+': number += operand; break;
                    case '-': number -= operand; break;
                }
            }

            return targetType == typeof(GridLength) ? new GridLength(number) : (object)number;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
