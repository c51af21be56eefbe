/*
 * Exposes one shared en-GB CultureInfo, created once when the class initializes.
 */
using System.Globalization;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class CultureInfoHelper
    {
        private static CultureInfo _en_GB;
        public static CultureInfo en_GB =
            _en_GB ?? (_en_GB = new CultureInfo("en-GB"));
    }
}
