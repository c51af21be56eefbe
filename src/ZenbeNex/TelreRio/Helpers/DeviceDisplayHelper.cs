/*
 * Reads the main display's information once, at class initialization.
 */
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class DeviceDisplayHelper
    {
        private static readonly DisplayInfo MainDisplayInfo = DeviceDisplay.MainDisplayInfo;
    }
}
