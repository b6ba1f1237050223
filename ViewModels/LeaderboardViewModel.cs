using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>「我的战绩」排行榜里某一款游戏的一节（头部 + 前 5 名成绩）。</summary>
public class LeaderboardSection : BaseViewModel
{
    public string GameEmoji { get; set; } = string.Empty;
    public string GameTitle { get; set; } = string.Empty;

    /// <summary>按名次依次铺开。</summary>
    public ObservableCollection<LeaderboardRow> Rows { get; } = new();
}

/// <summary>战绩排行榜里的一行（一条成绩）。</summary>
public class LeaderboardRow : BaseViewModel
{
    public string Rank { get; set; } = string.Empty;        // 🥇🥈🥉 或 4..5
    public string DifficultyLabel { get; set; } = string.Empty;  // "简单" 等
    public string ScoreText { get; set; } = string.Empty;   // "8 / 10"
    public string DateText { get; set; } = string.Empty;    // "MM/dd"
}

/// <summary>
/// 「我的战绩」页：
/// 把玩过的每款游戏的前 5 名成绩汇总显示；没玩过的游戏不出现，给孩子一点成就感。
/// </summary>
public class LeaderboardViewModel : BaseViewModel
{
    public ObservableCollection<LeaderboardSection> Sections { get; } = new();

    /// <summary>记录荣誉榜上这条战绩是谁玩出来的（当前孩子的昵称）。</summary>
    public string OwnerName => ServiceProvider.Get<ISettingsService>().Current.Nickname;

    /// <summary>
    /// Not notified on change; valid because Sections is filled only in the constructor.
    /// </summary>
    public bool IsEmpty => Sections.Count == 0;
    public bool IsNotEmpty => !IsEmpty;

    public LeaderboardViewModel()
    {
        var leaderboard = ServiceProvider.Get<ILeaderboardService>();

        foreach (var game in GameCatalog.All)
        {
            // At most 5 entries per game; games with no records get no section.
            var entries = leaderboard.GetTop(game.Type, 5);
            if (entries.Count == 0) continue;

            var section = new LeaderboardSection
            {
                GameEmoji = game.Emoji,
                GameTitle = game.Title
            };
            var rank = 1;
            foreach (var e in entries)
            {
                section.Rows.Add(new LeaderboardRow
                {
                    Rank = rank switch { 1 => "🥇", 2 => "🥈", 3 => "🥉", _ => rank.ToString() },
                    DifficultyLabel = DifficultyHelper.Label(e.Difficulty),
                    ScoreText = $"{e.Score} / {e.MaxScore}",
                    DateText = e.Date.ToString("MM/dd")
                });
                rank++;
            }
            Sections.Add(section);
        }
    }
}
