using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把抑郁症测试游戏(<c>Assets/Depression/</c>)从应用包
/// (<c>AppPackage/Depression/index.html</c>)释放到本地
/// (<c>AppDataDirectory/depression/</c>),并返回其 file:// 入口。
/// 本地化后 WebView 直接加载 file://,无 asset proxy;
/// 版本哨兵不一致时重新释放,避免沿用陈旧版本。
/// </summary>
public static class DepressionAssets
{
    private const string AssetName = "Depression/index.html";
    private const string Folder = "depression";
    /// <summary>
    /// Bump this value whenever index.html changes; installs holding an older sentinel re-extract
    /// on next launch.
    /// </summary>
    private const string Version = "3";      // index.html 版本哨兵；改了 index.html 记得递增

    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);
    public static string IndexPath => Path.Combine(RootPath, "index.html");
    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    public static async Task<string> EnsureExtractedAsync()
    {
        // Created first so both the version check and the file writes have a folder to work in.
        Directory.CreateDirectory(RootPath);
        // The extracted file is reused only while the sentinel matches; otherwise it is
        // overwritten below.
        if (IsUpToDate()) return new Uri(IndexPath).AbsoluteUri;
        try
        {
            using var src = await FileSystem.OpenAppPackageFileAsync(AssetName);
            using var dst = File.Create(IndexPath);
            await src.CopyToAsync(dst);
            // Written last, so an interrupted copy leaves no matching sentinel and extraction
            // repeats next time.
            await File.WriteAllTextAsync(VersionFilePath, Version);
        }
        catch { /* WebView 会自己兜底报错;别让解压失败阻断启动 */ }
        // Returned even after a failure; WebView then reports the missing page itself.
        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            // Any read error counts as out of date, forcing a fresh copy.
            return File.Exists(IndexPath)
                && File.Exists(VersionFilePath)
                && File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch { return false; }
    }
}
