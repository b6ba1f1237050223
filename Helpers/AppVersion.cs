using Microsoft.Maui.ApplicationModel;

namespace KidsSafeDesktop.Helpers;

/// <summary>应用版本号与对外展示的版本文字。</summary>
public static class AppVersion
{
    /// <summary>
    /// Raw version string; Display prefixes it with the app name and "v".
    /// </summary>
    public static string Version => AppInfo.Current.VersionString;

    public static string Display => "儿童安全桌面 v" + AppInfo.Current.VersionString;
}
