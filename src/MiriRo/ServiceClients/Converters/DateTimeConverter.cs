/*
 * Lets Newtonsoft.Json read and write dates in ISO form, with an optional format string fixed when
 * the converter is built.
 */
using Newtonsoft.Json.Converters;

namespace MiriRo.ServiceClients.Converters
{
    public class DateTimeConverter : IsoDateTimeConverter
    {
        public DateTimeConverter()
        {
        }

        public DateTimeConverter(string dateTimeFormat)
                : this()
        {
            DateTimeFormat = dateTimeFormat;
        }
    }
}
