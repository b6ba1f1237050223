namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 把小游戏页面的 HTML/CSS/图片随应用分发，拷到数据目录后由本地 WebView 离线加载。
/// </summary>
public static class PlaylandAssets
{
    private const string AssetPrefix = "Playland/";
    private const string Folder = "playland";
    /// <summary>提高后旧设备上的缓存会被覆盖并拿到新页面。</summary>
    private const string Version = "3";

    /// <summary>落地后的绝对目录。</summary>
    public static string RootPath => Path.Combine(FileSystem.AppDataDirectory, Folder);

    /// <summary>主页面绝对路径。</summary>
    public static string IndexPath => Path.Combine(RootPath, "index.html");

    private static string VersionFilePath => Path.Combine(RootPath, ".assetversion");

    /// <summary>落地（若未落地 / 版本落后）并返回主页面 file://。</summary>
    public static async Task<string> EnsureExtractedAsync()
    {
        var root = RootPath;
        Directory.CreateDirectory(root);

        if (!IsUpToDate())
        {
            // 逐个文件从包内拷出，覆盖旧缓存
            foreach (var rel in Files)
            {
                var dest = Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar));
                var dir = Path.GetDirectoryName(dest);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                try
                {
                    await using var src = await FileSystem.OpenAppPackageFileAsync(AssetPrefix + rel);
                    await using var dst = File.Create(dest);
                    await src.CopyToAsync(dst);
                }
                catch
                {
                    // 单个文件拷贝失败不影响其余文件
                }
            }

            // The version is written even when some copies failed, so those files are not retried
            // until Version changes.
            try { await File.WriteAllTextAsync(VersionFilePath, Version); } catch { }
        }

        return new Uri(IndexPath).AbsoluteUri;
    }

    private static bool IsUpToDate()
    {
        try
        {
            var index = IndexPath;
            // Only index.html is checked; other missing files do not trigger a new copy.
            if (!File.Exists(index) || !File.Exists(VersionFilePath)) return false;
            return File.ReadAllText(VersionFilePath).Trim() == Version;
        }
        catch { return false; }
    }

    /// <summary>
    /// Paths are relative to the Playland/ package folder and use forward slashes; a new page or
    /// image must be added here to be copied.
    /// </summary>
    private static readonly string[] Files =
    {
        "index.html",
        "pages/plane_war.html",
        "pages/gomoku.html",
        "pages/snake_kids.html",
        "pages/gem_match.html",
        "pages/animal_chess.html",
        "pages/chinese_chess.html",
        "pages/penguin_hit.html",
        "pages/make_ten.html",
        "pages/math_pilot.html",
        "pages/poem_puzzle.html",
        "pages/radical_merge.html",
        "pages/word_balloon.html",
        "pages/pictograph_match.html",
        "pages/car_rush.html",
        "pages/light_puzzle.html",
        "pages/assets/mobile.css",
        "pages/assets/images/boss.png",
        "pages/assets/images/enemy.png",
        "pages/assets/images/hero_aurora.png",
        "pages/assets/images/hero_phantom.png",
        "pages/assets/images/hero_titan.png",
        "pages/assets/images/space_bg.jpg",
    };
}
