/*
 * Drives the settings, star, leaderboard and screen-time services inside a started program held by
 * an AppSession, and checks what each one stores and computes. Code that changes the registered
 * services runs on the UI thread through OnUi. A separate SettingsService that loads the same
 * store then confirms what reached disk. StarCenter is static, so its test resets it before and
 * after use.
 */
namespace KidsSafeDesktop.Tests;

/// <summary>The stores and rules that the pages rest on, through the started program's own services.</summary>
public class ServicesTests
{
    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
        using var s = new AppSession();
        // OnUi runs the lambda on the UI thread and hands back its result, so the body returns 0
        // only to give it one.
        s.OnUi(() =>
        {
            var settings = ServiceProvider.Get<ISettingsService>();
            settings.Current.DailyLimitMinutes = 42;
            settings.Current.Nickname = "小月亮";
            settings.SaveAsync().Wait();
            return 0;
        });
        // A new SettingsService loaded from storage shows the values were written out, not just
        // kept in the running program's Current.
        var reread = new SettingsService();
        reread.LoadAsync().Wait();
        Assert.Equal(42, reread.Current.DailyLimitMinutes);
        Assert.Equal("小月亮", reread.Current.Nickname);
    }

    [Fact]
    public void PinIsSetVerifiedAndClearedWithoutKeepingItInPlainText()
    {
        using var s = new AppSession();
        var settings = s.Get<ISettingsService>();
        Assert.False(settings.HasPin);
        // With no PIN set, even the empty string fails verification.
        Assert.False(settings.VerifyPin(""));
        settings.SetPin("2468");
        Assert.True(settings.HasPin);
        Assert.True(settings.VerifyPin("2468"));
        Assert.False(settings.VerifyPin("2469"));
        settings.SaveAsync().Wait();
        // The data folder must hold exactly one settings*.json, and the PIN digits must not appear
        // anywhere in its text.
        Assert.DoesNotContain("2468", File.ReadAllText(Directory.GetFiles(s.DataDir, "settings*.json").Single()));
        // An empty PIN clears the stored one, so HasPin turns false again.
        settings.SetPin("");
        Assert.False(settings.HasPin);
    }

    [Fact]
    public void StarCenterCountsStarsStreakBadgesAndHistory()
    {
        using var s = new AppSession();
        // StarCenter keeps static state that would otherwise carry over from earlier tests.
        StarCenter.Reset();
        var first = StarCenter.Award("game", "Maze", "迷宫", "🧩", 3, "", perfect: true);
        Assert.Equal(3, first.Total);
        Assert.Equal(1, first.Streak);
        Assert.True(first.IsFirstAwardToday);
        Assert.Contains(first.NewBadges, b => b.Id == "first_star");
        var second = StarCenter.Award("learn", "poem", "古诗", "📜", 2, "", perfect: false);
        Assert.False(second.IsFirstAwardToday);
        Assert.Empty(second.NewBadges);
        // After awards of 3 and 2 stars: 5 in total, 5 today, one distinct game (only the "game"
        // award counts), and one award from "poem".
        Assert.Equal((5, 5, 1, 1), (StarCenter.Total, StarCenter.Today, StarCenter.DistinctGamesPlayed, StarCenter.CountOf("poem")));
        Assert.Equal("poem", StarCenter.Recent(1).Single().SourceId);
        Assert.True(StarCenter.Badges().Single(b => b.Id == "first_star").Unlocked);
        // Worked values: a ratio of 1 gives 5 stars, 0.8 gives 4, and 0.1 still gives 1.
        Assert.Equal((5, 4, 1), (StarCenter.StarsFromRatio(1), StarCenter.StarsFromRatio(0.8), StarCenter.StarsFromRatio(0.1)));
        StarCenter.Reset();
        Assert.Equal(0, StarCenter.Total);
    }

    [Fact]
    public void LeaderboardRecordsRanksByPointsAndClears()
    {
        using var s = new AppSession();
        var board = s.Get<ILeaderboardService>();
        // Every entry is a Maze score out of 10 dated now; only score and difficulty vary.
        ScoreEntry Entry(int score, GameDifficulty d) => new() { Game = GameType.Maze, Difficulty = d, Score = score, MaxScore = 10, Date = DateTime.Now };
        Assert.True(board.Record(Entry(5, GameDifficulty.Easy)));
        // Record returns false for an entry equal to one already kept.
        Assert.False(board.Record(Entry(5, GameDifficulty.Easy)));
        Assert.True(board.Record(Entry(4, GameDifficulty.Hard)));
        var top = board.GetTop(GameType.Maze);
        // Hard with 4 ranks above Easy with 5, so the order comes from points that weigh
        // difficulty, not from the raw score.
        Assert.Equal(GameDifficulty.Hard, top[0].Difficulty);
        Assert.Empty(board.GetTop(GameType.Tetris));
        board.Clear();
        Assert.Empty(board.GetTop(GameType.Maze));
    }

    [Fact]
    public void ScreenTimeRaisesLimitReachedOnceTheDayIsUsedUp()
    {
        using var s = new AppSession();
        var time = s.Get<IScreenTimeService>();
        int reached = 0;
        s.OnUi(() =>
        {
            ServiceProvider.Get<ISettingsService>().Current.DailyLimitMinutes = 1;
            // The timer is stopped while today's used time is preset under the "kids_used_" +
            // yyyyMMdd key, and started again once the handler is attached.
            time.Stop();
            // With a 1-minute limit, 58.5 used seconds leave about 1.5 s, which matches the bound
            // of 2 s checked below.
            Preferences.Default.Set("kids_used_" + DateTime.Now.ToString("yyyyMMdd"), 58.5);
            time.LimitReached += (_, _) => reached++;
            time.Start();
            return 0;
        });
        Assert.True(time.Remaining <= TimeSpan.FromSeconds(2));
        Assert.True(s.Driver.WaitUntil(() => time.IsLockedOut, TimeSpan.FromSeconds(5)));
        // Waiting past the lockout gives a repeated LimitReached time to fire, yet the count must
        // stay at exactly one.
        Thread.Sleep(1500);
        Assert.Equal(1, reached);
        Assert.Equal(TimeSpan.Zero, time.Remaining);
    }
}
