// Stand-in for Xamarin.Essentials' DeviceDisplay: a phone-sized screen (1080 x 1920 pixels, density 3); KeepScreenOn is kept.
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3);

        public static bool KeepScreenOn { get; set; }
    }
}
