using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>游戏排行榜。</summary>
public interface ILeaderboardService
{
    /// <summary>Returns true when the entry beats the best score of its game and difficulty.</summary>
    bool Record(ScoreEntry entry);
    IReadOnlyList<ScoreEntry> GetTop(GameType game, int n = 10);
    void Clear();
}
