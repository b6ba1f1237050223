using System.IO.Compression;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把 NSFD 小游戏打包成 Nsfd.zip 随应用分发，首次使用时解包到数据目录，由 WebView 离线加载。
/// </summary>
public static class NsfdAssets
{
    private const string AssetName = "Nsfd.zip";
    private const string Folder = "nsfd";
    /// <summary>提高后旧缓存会被整体覆盖，拿到新打包的资源。</summary>
    private const string Version = "1";
    /// <summary>
    /// Entries under this top folder are stripped of it, so "Nsfd/index.html" lands at the root as
    /// index.html.
    /// </summary>
    private const string ZipTop = "Nsfd/";

    /// <summary>解包后的根目录。</summary>
    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);

    /// <summary>主页面绝对路径。</summary>
    public static string IndexPath => Path.Combine(RootPath, "index.html");

    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    /// <summary>解包（若未解包 / 版本落后）并返回主页面 file://。</summary>
    public static async Task<string> EnsureExtractedAsync()
    {
        var root = RootPath;
        Directory.CreateDirectory(root);

        // Up to date means index.html exists and the version file holds exactly Version; otherwise
        // the whole folder is rebuilt.
        if (!IsUpToDate())
        {
            // Deletion removes stale files from an older package; if it fails, extraction
            // overwrites on top of what remains.
            try { if (Directory.Exists(root)) Directory.Delete(root, true); } catch { }
            Directory.CreateDirectory(root);

            await using var stream = await FileSystem.OpenAppPackageFileAsync(AssetName);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
            foreach (var entry in archive.Entries)
            {
                // Directory entries have an empty Name and a trailing slash and produce no file.
                if (string.IsNullOrEmpty(entry.Name) && entry.FullName.EndsWith("/")) continue;

                var rel = entry.FullName;
                if (rel.StartsWith(ZipTop, StringComparison.OrdinalIgnoreCase))
                    rel = rel.Substring(ZipTop.Length);
                // The top folder entry itself becomes empty after stripping and is skipped.
                if (string.IsNullOrEmpty(rel) || rel.EndsWith("/")) continue;

                var dest = Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar));
                var dir = Path.GetDirectoryName(dest);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                try
                {
                    entry.ExtractToFile(dest, overwrite: true);
                }
                catch
                {
                    /* 单条解包失败跳过，避免整体失败 */
                }
            }

            // The version is written even if some entries failed, so missing files are not retried
            // until Version changes.
            try { await File.WriteAllTextAsync(VersionFilePath, Version); } catch { }
        }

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
