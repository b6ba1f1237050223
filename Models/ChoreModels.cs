using System.Text.Json.Serialization;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 家务任务
/// </summary>
public class ChoreTask
{
    public string Id { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🧹";
    public string Name { get; set; } = string.Empty;
    public int Points { get; set; } = 5;
    public ChoreDifficulty Difficulty { get; set; }
    public bool Custom { get; set; }

    /// <summary>
    /// Display-only values derived from Difficulty are left out of JSON, so saved files carry only
    /// the enum.
    /// </summary>
    [JsonIgnore]
    public string DifficultyLabel => Difficulty switch
    {
        ChoreDifficulty.Easy => "简单",
        ChoreDifficulty.Medium => "中等",
        _ => "困难"
    };

    [JsonIgnore]
    public string DifficultyEmoji => Difficulty switch
    {
        ChoreDifficulty.Easy => "🟢",
        ChoreDifficulty.Medium => "🟡",
        _ => "🔴"
    };

    [JsonIgnore]
    public Microsoft.Maui.Graphics.Color DifficultyColor => Difficulty switch
    {
        ChoreDifficulty.Easy => Microsoft.Maui.Graphics.Color.FromArgb("#4A8A4A"),
        ChoreDifficulty.Medium => Microsoft.Maui.Graphics.Color.FromArgb("#B8860B"),
        _ => Microsoft.Maui.Graphics.Color.FromArgb("#C04848")
    };

    [JsonIgnore]
    public Microsoft.Maui.Graphics.Color DifficultyBg => Difficulty switch
    {
        ChoreDifficulty.Easy => Microsoft.Maui.Graphics.Color.FromArgb("#E0F5E0"),
        ChoreDifficulty.Medium => Microsoft.Maui.Graphics.Color.FromArgb("#FFF0D6"),
        _ => Microsoft.Maui.Graphics.Color.FromArgb("#FFE0E0")
    };
}

/// <summary>
/// 小家务·奖励项
/// </summary>
public class ChoreReward
{
    public string Id { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🎁";
    public string Name { get; set; } = string.Empty;
    public int Points { get; set; } = 20;
    public string Description { get; set; } = string.Empty;
    public bool Custom { get; set; }
}

/// <summary>
/// 积分信息
/// </summary>
public class ChorePoints
{
    /// <summary>
    /// Current is the spendable balance, Total is the lifetime amount earned, and Exchanged is the
    /// amount spent on rewards.
    /// </summary>
    public int Current { get; set; }
    public int Total { get; set; }
    public int Exchanged { get; set; }
}

/// <summary>
/// 家务数据存储容器
/// </summary>
public class ChoreStore
{
    public bool ParentMode { get; set; }
    public List<ChoreTask> Tasks { get; set; } = new();
    public List<ChoreReward> Rewards { get; set; } = new();
    public List<ChoreRecord> Records { get; set; } = new();
    public List<ChoreRedemption> Redemptions { get; set; } = new();
    public ChorePoints Points { get; set; } = new();
    /// <summary>
    /// Stored as strings with an empty default, so the first daily or weekly bonus check sees no
    /// earlier award.
    /// </summary>
    public string LastBonusDate { get; set; } = string.Empty;
    public string LastWeekBonusDate { get; set; } = string.Empty;
}
