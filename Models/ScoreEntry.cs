using System.Text.Json.Serialization;

namespace KidsSafeDesktop.Models;

/// <summary>一条成绩记录（游戏、难度、分数、日期）。用于家长报告的成绩趋势。</summary>
public class ScoreEntry
{
    /// <summary>玩家（学龄前简化为“小朋友”）。</summary>
    public string Player { get; set; } = "小朋友";

    /// <summary>游戏类型。</summary>
    public GameType Game { get; set; }

    /// <summary>难度。</summary>
    public GameDifficulty Difficulty { get; set; }

    /// <summary>得分。</summary>
    public int Score { get; set; }

    /// <summary>满分。</summary>
    public int MaxScore { get; set; }

    /// <summary>日期。</summary>
    public DateTime Date { get; set; }

    /// <summary>按难度系数加权后的积分。</summary>
    [JsonIgnore]
    public int Points => Score * DifficultyHelper.Factor(Difficulty);
}
