using System.Collections.Generic;
using System.Linq;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 基于 ISettingsService 持久化的排行榜实现。
/// 保留每个游戏最多 50 条。
/// </summary>
public class LeaderboardService : ILeaderboardService
{
    private readonly ISettingsService _settings;

    public LeaderboardService(ISettingsService settings)
    {
        _settings = settings;
    }

    public bool Record(ScoreEntry entry)
    {
        var list = _settings.Current.HighScores;
        // The previous best is read before the new entry is added, so a tie with the old best does
        // not count as a new record.
        var best = BestScore(entry.Game, entry.Difficulty);

        list.Add(entry);
        // 清理：每游戏保留前 50
        if (list.Count > 50)
        {
            // Trimming runs only once the whole list passes 50, then keeps the top 50 per game
            // across all difficulties, ranked by Points and then newest Date.
            var trimmed = list
                .GroupBy(e => e.Game)
                .SelectMany(g =>
                    g.OrderByDescending(e => e.Points)
                     .ThenByDescending(e => e.Date)
                     .Take(50))
                .ToList();
            list.Clear();
            list.AddRange(trimmed);
        }
        // The save is not awaited, so Record returns before the board is persisted.
        _ = _settings.SaveAsync();
        // The record check uses Score while trimming ranks by Points; an entry only needs to beat
        // the best of its own game and difficulty.
        return entry.Score > best;
    }

    public IReadOnlyList<ScoreEntry> GetAll() => _settings.Current.HighScores.ToList();

    public IReadOnlyList<ScoreEntry> GetTop(GameType game, int n = 10)
        => _settings.Current.HighScores
            .Where(e => e.Game == game)
            .OrderByDescending(e => e.Points)
            .ThenByDescending(e => e.Date)
            .Take(n)
            .ToList();

    /// <summary>
    /// Returns 0 when that game and difficulty have no entries.
    /// </summary>
    public int BestScore(GameType game, GameDifficulty difficulty)
        => _settings.Current.HighScores
            .Where(e => e.Game == game && e.Difficulty == difficulty)
            .OrderByDescending(e => e.Score)
            .FirstOrDefault()?.Score ?? 0;

    public void Clear()
    {
        _settings.Current.HighScores.Clear();
        _ = _settings.SaveAsync();
    }
}
