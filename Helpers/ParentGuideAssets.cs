namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把单文件的「守护手册」从应用包拷到数据目录，由 WebView 从本地文件加载。
/// </summary>
public static class ParentGuideAssets
{
    /// <summary>应用包内的资源名。</summary>
    private const string AssetName = "ParentGuide/index.html";
    private const string Folder = "parentguide";
    private const string Version = "3";

    /// <summary>落地目录的绝对路径。</summary>
    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);

    /// <summary>落地后的主页面绝对路径。</summary>
    public static string IndexPath => Path.Combine(RootPath, "index.html");

    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    /// <summary>落地（若未落地 / 版本落后）并返回主页面 file:// 地址。</summary>
    public static async Task<string> EnsureExtractedAsync()
    {
        // The directory must exist before File.Create and the version file write.
        Directory.CreateDirectory(RootPath);

        if (IsUpToDate())
            return new Uri(IndexPath).AbsoluteUri;

        try
        {
            await using var src = await FileSystem.OpenAppPackageFileAsync(AssetName);
            await using var dst = File.Create(IndexPath);
            await src.CopyToAsync(dst);
            // The version is written only after a full copy, so a failed copy is retried on the
            // next call.
            await File.WriteAllTextAsync(VersionFilePath, Version);
        }
        catch
        {
            // 落地失败不抛出，下次进入时会重试。
        }

        // On failure the returned address may point at a missing or partial file.
        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            if (!File.Exists(IndexPath) || !File.Exists(VersionFilePath)) return false;
            return File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch { return false; }
    }
}
