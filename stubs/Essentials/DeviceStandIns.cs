// Stand-in for MAUI Essentials' DeviceInfo and DeviceDisplay on Windows: plain net10.0 answers
// "Unknown" and a 0×0 display; here the device is a WinUI desktop with a 1920×1080 screen at scale 1.
namespace KidsSafeDesktop.Stubs;

internal sealed class DeviceInfoStandIn : IDeviceInfo
{
    public string Model => ReadDmi("product_name");
    public string Manufacturer => ReadDmi("sys_vendor");
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;

    private static string ReadDmi(string field)
    {
        try { return File.ReadAllText("/sys/class/dmi/id/" + field).Trim(); }
        catch { return "Unknown"; }
    }
}

internal sealed class DeviceDisplayStandIn : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo { get; } =
        new(1920, 1080, 1.0, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60f);

    // The stand-in screen never changes.
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}
