using Microsoft.UI.Xaml;

namespace KidsSafeDesktop.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        this.InitializeComponent();
        // Recover the taskbar on every launch in case the previous kiosk run
        // was killed before it could restore it, and hook every exit
        // path so this never happens again. (See WindowsKioskService.)
        try
        {
            // Recovery must run before registering the handlers, and any exception is swallowed so
            // startup continues.
            Platforms.Windows.WindowsKioskService.RecoverTaskbarIfNeeded();
            Platforms.Windows.WindowsKioskService.RegisterExitHandlers();
        }
        catch
        {
        }
    }

    /// <summary>
    /// The Windows host defers all app and service setup to the shared MauiProgram.
    /// </summary>
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
