using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把「36 内容大区」知识点地图 <c>Assets/edu36/</c> 从打包资源释放到本地
/// (<c>AppDataDirectory/edu36/</c>)，并返回其 file:// 入口。
/// 原理/做法沿用 <see cref="DepressionAssets"/>：见该类注释。
/// 改了 <c>index.html</c> 后把 <see cref="Version"/> 加 1 即可让老安装刷新缓存。
/// </summary>
public static class Edu36Assets
{
    private const string AssetName = "edu36/index.html";
    private const string Folder = "edu36";
    private const string Version = "1";

    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);
    public static string IndexPath => Path.Combine(RootPath, "index.html");
    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    public static async Task<string> EnsureExtractedAsync()
    {
        // Ensures the target folder exists before the sentinel check and writes.
        Directory.CreateDirectory(RootPath);
        if (IsUpToDate()) return new Uri(IndexPath).AbsoluteUri;
        try
        {
            using var src = await FileSystem.OpenAppPackageFileAsync(AssetName);
            using var dst = File.Create(IndexPath);
            await src.CopyToAsync(dst);
            // The sentinel goes last so a partial copy is redone next launch.
            await File.WriteAllTextAsync(VersionFilePath, Version);
        }
        catch { /* WebView 会自己兜底报错；别让解压失败阻断启动 */ }
        // The same file URI is returned whether extraction succeeded or not.
        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            // Stale or unreadable files count as out of date and trigger a fresh copy.
            return File.Exists(IndexPath)
                && File.Exists(VersionFilePath)
                && File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch { return false; }
    }
}
