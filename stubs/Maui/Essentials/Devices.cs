// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.Devices): an Android phone held in portrait; vibrating is
// a notice to the phone (PhoneHost.Notify).
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Devices;

public readonly record struct DevicePlatform(string Name)
{
    public static DevicePlatform Android { get; } = new("Android");
    public static DevicePlatform iOS { get; } = new("iOS");

    public override string ToString() => Name;
}

public interface IDeviceInfo
{
    DevicePlatform Platform { get; }
    string Model { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new Phone();

    sealed class Phone : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
        public string Model => "Phone stand-in";
    }
}

public enum DisplayOrientation { Unknown, Portrait }

public readonly struct DisplayInfo
{
    public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
    {
        Width = width;
        Height = height;
        Density = density;
        Orientation = orientation;
    }

    public double Width { get; }
    public double Height { get; }
    public double Density { get; }
    public DisplayOrientation Orientation { get; }
}

public interface IDeviceDisplay
{
    DisplayInfo MainDisplayInfo { get; }
}

public static class DeviceDisplay
{
    public static IDeviceDisplay Current { get; } = new Phone();

    public static DisplayInfo MainDisplayInfo => Current.MainDisplayInfo;

    sealed class Phone : IDeviceDisplay
    {
        /// <summary>
        /// Fixed at 1080 by 2400, density 2.75, portrait; MAUI reads the actual screen and raises
        /// MainDisplayInfoChanged when it changes.
        /// </summary>
        public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait);
    }
}

public static class Vibration
{
    public static void Vibrate() => PhoneHost.Notify("vibration", "the phone vibrates");
}
