using System.Runtime.InteropServices;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using Microsoft.UI.Windowing;

#nullable enable

namespace KidsSafeDesktop.Platforms.Windows;

/// <summary>
/// Kiosk mode on Windows: the window goes full screen on top and the taskbar is hidden. A hidden
/// taskbar is remembered in Preferences, so a run that dies in kiosk mode has it shown again on
/// the next launch (RecoverTaskbarIfNeeded) or on the way out (RegisterExitHandlers).
/// </summary>
public class WindowsKioskService : IKioskService
{
    // Set just before the taskbar is hidden and cleared once it is shown again.
    private const string TaskbarHiddenKey = "kiosk_taskbar_hidden";

    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    private static bool _exitHandlersRegistered;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string lpClassName, string? lpWindowName);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public async Task EnterKioskAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (PlatformWindow() is { } window)
            {
                window.AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
                window.AppWindow.MoveInZOrderAtTop();
            }
        });

        // The marker goes first, so a crash right after hiding still leaves a trace to recover
        // from; a hide that fails leaves nothing to recover.
        Preferences.Set(TaskbarHiddenKey, true);
        if (!SetTaskbarVisible(false))
        {
            Preferences.Remove(TaskbarHiddenKey);
        }
    }

    public async Task BringToFrontAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (PlatformWindow() is { } window)
            {
                window.Activate();
                window.AppWindow.MoveInZOrderAtTop();
            }
        });
    }

    public async Task ExitAppAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            PlatformWindow()?.AppWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
        });
        RestoreTaskbar();
        await MainThread.InvokeOnMainThreadAsync(() => Application.Current?.Quit());
    }

    /// <summary>
    /// Shows a taskbar that an earlier run hid and never restored (it was killed or crashed).
    /// </summary>
    public static void RecoverTaskbarIfNeeded() => RestoreTaskbar();

    /// <summary>
    /// Restores the taskbar however the process ends: normal exit or an unhandled exception.
    /// </summary>
    public static void RegisterExitHandlers()
    {
        if (_exitHandlersRegistered)
        {
            return;
        }
        _exitHandlersRegistered = true;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => RestoreTaskbar();
        AppDomain.CurrentDomain.UnhandledException += (_, _) => RestoreTaskbar();
    }

    private static void RestoreTaskbar()
    {
        try
        {
            if (!Preferences.Get(TaskbarHiddenKey, false))
            {
                return;
            }
            // The marker stays when showing fails, so the next launch tries again.
            if (SetTaskbarVisible(true))
            {
                Preferences.Remove(TaskbarHiddenKey);
            }
        }
        catch (Exception ex)
        {
            DiagLog.Append("nav.log", "[儿童模式] 恢复任务栏失败: " + ex.Message);
        }
    }

    /// <summary>
    /// The native WinUI window behind the app's first MAUI window, or null before it exists.
    /// </summary>
    private static Microsoft.UI.Xaml.Window? PlatformWindow() =>
        Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView as Microsoft.UI.Xaml.Window;

    private static bool SetTaskbarVisible(bool visible)
    {
        try
        {
            var taskbar = FindWindow("Shell_TrayWnd", null);
            if (taskbar == IntPtr.Zero)
            {
                return false;
            }
            ShowWindow(taskbar, visible ? SW_SHOW : SW_HIDE);
            return true;
        }
        catch (Exception ex)
        {
            // No Windows shell here (user32 missing): the taskbar stays as it is.
            DiagLog.Append("nav.log", $"[儿童模式] {(visible ? "显示" : "隐藏")}任务栏失败: {ex.GetType().Name}: {ex.Message.Split('\n')[0].Trim()}");
            return false;
        }
    }
}
