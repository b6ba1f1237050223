using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

#nullable enable

namespace KidsSafeDesktop.Platforms.Windows;

public class WindowsAppLauncherService : IAppLauncherService
{
    public async Task LaunchAsync(AppItem app)
    {
        var target = app.LaunchTarget;
        if (string.IsNullOrWhiteSpace(target))
        {
            return;
        }

        try
        {
            // Web and mail targets go through the WinRT launcher; a target like "http-foo" also
            // matches here and fails in the Uri constructor.
            if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                || target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                await global::Windows.System.Launcher.LaunchUriAsync(new Uri(target));
                return;
            }

            // UseShellExecute lets the shell resolve both executables and protocol targets such as
            // "ms-photos:".
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch
        {
            throw;
        }
    }
}
