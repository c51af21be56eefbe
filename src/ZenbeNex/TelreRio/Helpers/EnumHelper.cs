using System;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// <see cref="TEnum"/> constructor
        /// </summary>
        /// <typeparam name="TEnum">The enumeration type to which to convert value.</typeparam>
        /// <param name="value">String representation to convert.</param>
        /// <param name="fallback">Default value to return if value cannot be matched to any Enum.</param>
        /// <returns>Instance of <see cref="TEnum"/></returns>
        public static TEnum Parse<TEnum>(string value, TEnum fallback)
            where TEnum : struct, IConvertible
        {
            // The struct and IConvertible constraint still admits non-enum types such as int,
            // hence this runtime check.
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("TEnum must be an Enum");

            if (string.IsNullOrEmpty(value))
                return fallback;

            // Enum.TryParse is case-sensitive here and also accepts numeric strings. For example,
            // "5" parses even when no member has the value 5.
            if (Enum.TryParse(value, out TEnum result))
                return result;

            return fallback;
        }

        /// <summary>
        /// <see cref="TEnum"/> constructor
        /// </summary>
        /// <typeparam name="TEnum">The enumeration type to which to convert value.</typeparam>
        /// <param name="value">Object instance to convert to <see cref="TEnum"/>.</param>
        /// <param name="fallback">Default value to return if value cannot be matched to any Enum.</param>
        /// <returns>Instance of <see cref="TEnum"/></returns>
        public static TEnum Parse<TEnum>(object value, TEnum fallback)
            where TEnum : struct, IConvertible
        {
            // The value is passed through ToString, so an enum or integer value parses by its name
            // or number; null goes to the fallback.
            return Parse(value?.ToString(), fallback);
        }
    }
}
