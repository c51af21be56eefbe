// Stand-in for Xamarin.Essentials' DeviceDisplay: a phone-sized screen (1080 pixels wide); KeepScreenOn is kept.
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width)
        {
            Width = width;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080);

        public static bool KeepScreenOn { get; set; }
    }
}
