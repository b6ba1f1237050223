// Stand-in for the Windows host's part of MAUI Essentials: plain net10.0 builds of
// Microsoft.Maui.Essentials throw NotImplementedInReferenceAssemblyException (or answer "Unknown")
// where MAUI's Windows build supplies Preferences, FileSystem, AppInfo, DeviceInfo, DeviceDisplay,
// Connectivity, SecureStorage, Browser, Launcher, Share, Clipboard, Screenshot, HapticFeedback and TextToSpeech.
// Install() hands each Essentials class an implementation from this folder through its internal
// SetDefault/SetCurrent, as the platform does. MainThread is the host dispatcher's business.
using System.Reflection;
using Microsoft.Maui.Media;

namespace KidsSafeDesktop.Stubs;

public static class EssentialsStandIns
{
    private static readonly object Gate = new();
    private static bool _devicesInstalled;

    /// <summary>The data folder the last Install() put FileSystem and Preferences on.</summary>
    public static string DataDirectory { get; private set; } = ResolveDataDirectory();

    /// <summary>KIDSSAFE_DATA when set, else ~/.local/share/KidsSafeDesktop (the local app-data folder).</summary>
    public static string ResolveDataDirectory()
    {
        var env = Environment.GetEnvironmentVariable("KIDSSAFE_DATA");
        var dir = !string.IsNullOrWhiteSpace(env)
            ? env
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KidsSafeDesktop");
        return Path.GetFullPath(dir);
    }

    /// <summary>
    /// Installs every stand-in. Safe to call again: the data folder is read afresh each time (so a
    /// test can point KIDSSAFE_DATA at its own folder first) and FileSystem and Preferences follow
    /// it; the in-memory ones (clipboard, speech, display, …) are installed once.
    /// </summary>
    public static void Install()
    {
        lock (Gate)
        {
            var data = ResolveDataDirectory();
            Directory.CreateDirectory(data);
            DataDirectory = data;
            TextToSpeechStandIn.ReadPace();

            Set(typeof(FileSystem), "SetCurrent", typeof(IFileSystem), new FileSystemStandIn(data));
            Set(typeof(Preferences), "SetDefault", typeof(IPreferences), new PreferencesStandIn(Path.Combine(data, "preferences.json")));
            Set(typeof(SecureStorage), "SetDefault", typeof(ISecureStorage), new SecureStorageStandIn(Path.Combine(data, "secure_storage.json")));

            if (_devicesInstalled)
                return;
            Set(typeof(AppInfo), "SetCurrent", typeof(IAppInfo), new AppInfoStandIn());
            Set(typeof(DeviceInfo), "SetCurrent", typeof(IDeviceInfo), new DeviceInfoStandIn());
            Set(typeof(DeviceDisplay), "SetCurrent", typeof(IDeviceDisplay), new DeviceDisplayStandIn());
            Set(typeof(Connectivity), "SetCurrent", typeof(IConnectivity), new ConnectivityStandIn());
            Set(typeof(Browser), "SetDefault", typeof(IBrowser), new BrowserStandIn());
            Set(typeof(Launcher), "SetDefault", typeof(ILauncher), new LauncherStandIn());
            Set(typeof(Share), "SetDefault", typeof(IShare), new ShareStandIn());
            Set(typeof(Clipboard), "SetDefault", typeof(IClipboard), new ClipboardStandIn());
            Set(typeof(Screenshot), "SetDefault", typeof(IScreenshot), new ScreenshotStandIn());
            Set(typeof(HapticFeedback), "SetDefault", typeof(IHapticFeedback), new HapticFeedbackStandIn());
            Set(typeof(TextToSpeech), "SetDefault", typeof(ITextToSpeech), new TextToSpeechStandIn());
            _devicesInstalled = true;
        }
    }

    private static void Set(Type essentials, string setter, Type contract, object implementation)
    {
        var method = essentials.GetMethod(setter, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, [contract])
            ?? throw new MissingMethodException(essentials.FullName, setter);
        method.Invoke(null, [implementation]);
    }
}
