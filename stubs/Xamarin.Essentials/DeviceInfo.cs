// Stand-in for Xamarin.Essentials' DeviceInfo and DeviceDisplay (package Xamarin.Essentials,
// whose netstandard build throws on device calls): an Android phone with a 1080 x 1920 screen.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        DevicePlatform(string devicePlatform)
        {
            this.devicePlatform = devicePlatform;
        }

        public override string ToString() => devicePlatform ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; } = DevicePlatform.Android;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        // Width and height are in pixels.
        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920);
    }
}
