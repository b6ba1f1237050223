namespace KidsSafeDesktop.Models;

public class ChildSettings
{
    public string PinHash { get; set; } = string.Empty;
    public int DailyLimitMinutes { get; set; } = 60;
    public List<AppItem> AllowedApps { get; set; } = new();
    public List<string> AllowedSites { get; set; } = new();

    // ── 游戏配置 ──
    public bool GamesEnabled { get; set; } = true;
    public List<string> EnabledGames { get; set; } = new();  // 启用的游戏类型
    public GameDifficulty Difficulty { get; set; } = GameDifficulty.Medium;  // 游戏难度
    public string AccountId { get; set; } = string.Empty;

    /// <summary>判断某个游戏是否启用</summary>
    public bool IsGameEnabled(GameType type)
    {
        // Turning games off overrides the per-game list, so nothing is enabled regardless of its
        // contents.
        if (!GamesEnabled) return false;
        // A null or empty list means no restriction: every game type counts as enabled.
        if (EnabledGames == null || EnabledGames.Count == 0) return true;
        // Entries are matched against the enum member name exactly and case-sensitively, so
        // renaming a GameType member disables it for saved settings.
        return EnabledGames.Contains(type.ToString());
    }
    public string Nickname { get; set; } = "小朋友";
    public string AvatarEmoji { get; set; } = "🐯";
    public string ThemeId { get; set; } = "sunshine";

    /// <summary>天气设置：auto 表示自动定位；其他为指定城市（如"北京"）</summary>
    public string WeatherCity { get; set; } = "auto";

    /// <summary>喜马拉雅默认分类</summary>
    public string XimalayaDefaultCategory { get; set; } = "story";

    public bool ServerEnabled { get; set; }
    public bool OnlineContentEnabled { get; set; }
    public string ServerUrl { get; set; } = string.Empty;
    public string ServerToken { get; set; } = string.Empty;
    public List<ScoreEntry> HighScores { get; set; } = new();

    // ── 护眼模式 ──
    public bool EyeCareEnabled { get; set; }
    /// <summary>
    /// Filter strength as a fraction; 0.22 is the default.
    /// </summary>
    public double EyeCareIntensity { get; set; } = 0.22;
    public bool EyeCareAutoEnabled { get; set; }
    /// <summary>
    /// Hours are on a 24-hour clock; start 19 and end 7 describe a window that wraps past midnight.
    /// </summary>
    public int EyeCareAutoStartHour { get; set; } = 19;
    public int EyeCareAutoEndHour { get; set; } = 7;
}
