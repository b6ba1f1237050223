using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把「孩子的情绪日记」独立小游戏 <c>Assets/ChildPsych/</c> 从打包资源释放到本地
/// (<c>AppDataDirectory/childpsych/</c>)，并返回其 file:// 入口。
/// 原理/做法沿用 <see cref="DepressionAssets"/>：见该类注释。
/// 改了 <c>index.html</c> 后把 <see cref="Version"/> 加 1 即可让老安装刷新缓存。
/// </summary>
public static class ChildPsychAssets
{
    private const string AssetName = "ChildPsych/index.html";
    private const string Folder = "childpsych";
    private const string Version = "1";

    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);
    public static string IndexPath => Path.Combine(RootPath, "index.html");
    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    public static async Task<string> EnsureExtractedAsync()
    {
        // The folder must exist before the version check and before File.Create writes into it.
        Directory.CreateDirectory(RootPath);
        if (IsUpToDate()) return new Uri(IndexPath).AbsoluteUri;
        try
        {
            using var src = await FileSystem.OpenAppPackageFileAsync(AssetName);
            using var dst = File.Create(IndexPath);
            await src.CopyToAsync(dst);
            // The sentinel is written only after the copy succeeds, so a failed copy is retried on
            // next launch.
            await File.WriteAllTextAsync(VersionFilePath, Version);
        }
        catch { /* WebView 会自己兜底报错；别让解压失败阻断启动 */ }
        // The URI is returned even when extraction failed, so callers always get a path to load.
        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            // Needs both files and a matching sentinel; any I/O error counts as stale and triggers
            // re-extraction.
            return File.Exists(IndexPath)
                && File.Exists(VersionFilePath)
                && File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch { return false; }
    }
}
