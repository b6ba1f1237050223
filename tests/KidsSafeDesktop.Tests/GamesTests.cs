/*
 * Drives the games area through an AppSession the way a child would, reading each game's view
 * model on the UI thread to decide which item to tap. Each test opens the hub and taps a tile.
 * Play then repeats a step until a finished predicate holds. Ended checks for the result page, a
 * driver with no errors and exactly one leaderboard entry, so every test needs a fresh session
 * with an empty board. Items lists the on-screen collection items in display order, so view-model
 * indexes can be used to tap them directly. Other tests cover difficulty sizing, hub filters,
 * leaderboard ranking, the star board, the web games in Playland and the daily-time lockout.
 */
using System.Reflection;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Tests;

/// <summary>游戏乐园: the hub, the built-in games played to their end, the result page, the star board and Playland.</summary>
public class GamesTests
{
    /// <summary>
    /// Starts from Home and opens 游戏乐园. Every test begins here and disposes the session through
    /// using.
    /// </summary>
    private static AppSession Hub()
    {
        var s = AppSession.AtHome();
        s.Do("游戏乐园");
        s.Expect("GamesHubPage");
        return s;
    }

    /// <summary>Taps a tile on the hub and returns the game page's view model.</summary>
    private static T Open<T>(AppSession s, string tile, string page)
    {
        s.Do("wait 0.45"); // the tile grid ignores a second tap within 400 ms
        // The tile name is searched with its " · " separator, the same marker
        // HubFiltersTilesAndOpensTheLeaderboard counts to find hub tiles.
        s.Do(s.Find(" · " + tile));
        s.Expect(page);
        // The page's BindingContext is cast on the UI thread, so the cast throws if the page binds
        // a view model of another type.
        return s.OnUi(() => (T)s.Driver.CurrentPage!.BindingContext);
    }

    /// <summary>The collection items on screen (cards, cells, swatches, options), in order.</summary>
    private static List<string> Items(AppSession s) => s.Numbers("• ");

    /// <summary>
    /// Checks finished on the UI thread before each step and runs at most max steps, 60 by default.
    /// A game that ends early stops the loop, so max only limits a game that never ends. On failure
    /// the message carries the whole screen dump.
    /// </summary>
    private static void Play(AppSession s, Action step, Func<bool> finished, int max = 60)
    {
        for (var i = 0; i < max && !s.OnUi(finished); i++) step();
        Assert.True(s.OnUi(finished), "the game did not end:\n" + s.Screen);
    }

    /// <summary>The end: RewardResultPage comes up and the leaderboard holds the one score.</summary>
    private static ScoreEntry Ended(AppSession s, GameType game)
    {
        s.Expect("RewardResultPage");
        Assert.Contains("本局结束", s.Screen);
        Assert.Empty(s.Driver.Errors);
        // Assert.Single fails on zero or on several entries, so each caller must finish exactly
        // one game of that type before calling Ended.
        return Assert.Single(s.Get<ILeaderboardService>().GetTop(game));
    }

    /// <summary>
    /// Generic quiz driver. Each step asks answer for the right option's index and taps that item
    /// on screen. It then waits until the game ends or ProgressText changes, so the next step never
    /// reads the options of the question already answered.
    /// </summary>
    private static void Quiz<T>(AppSession s, T vm, Func<T, int> answer, Func<T, bool> finished)
    {
        Play(s, () =>
        {
            var i = s.OnUi(() => answer(vm));
            // ProgressText is read through reflection, so any view model that has this property
            // works with Quiz.
            var before = s.OnUi(() => vm!.GetType().GetProperty("ProgressText")!.GetValue(vm));
            s.Do(Items(s)[i]);
            s.Driver.WaitUntil(() => finished(vm) || !Equals(before, vm!.GetType().GetProperty("ProgressText")!.GetValue(vm)));
        }, () => finished(vm));
    }

    [Fact]
    public void PictureWordGamePlaysToTheResultPage()
    {
        using var s = Hub();
        var vm = Open<PictureWordGameViewModel>(s, "看图识字", "PictureWordGamePage");
        // Taps the option shown as "[text]" whose Text is the answer. No difficulty was chosen on
        // the hub, and the test expects 8 of 8 at Medium.
        Play(s, () => s.Do(s.Find("[" + s.OnUi(() => vm.Options.First(o => o.IsAnswer).Text) + "]")), () => vm.Finished);
        var e = Ended(s, GameType.PictureWord);
        Assert.Equal((8, 8, GameDifficulty.Medium), (e.Score, e.MaxScore, e.Difficulty));
    }

    [Fact]
    public void CountingGameWrongAnswerShowsFeedbackAndCostsNothing()
    {
        using var s = Hub();
        var vm = Open<CountingGameViewModel>(s, "数一数", "CountingGamePage");
        // A wrong option is tapped first, yet the full score of 8 is still expected afterwards, so
        // the mistake costs nothing.
        s.Do(s.Find("[" + s.OnUi(() => vm.Options.First(o => !o.IsAnswer).Number) + "]"));
        Assert.Contains("再数一数～", s.Screen);
        Play(s, () => s.Do(s.Find("[" + s.OnUi(() => vm.Options.First(o => o.IsAnswer).Number) + "]")), () => vm.Finished);
        Assert.Equal(8, Ended(s, GameType.Counting).Score);
    }

    [Fact]
    public void MatchingGamePairsEveryCard()
    {
        using var s = Hub();
        PlayMatching(s, Open<MatchingGameViewModel>(s, "拼图配对", "MatchingGamePage"));
        var e = Ended(s, GameType.Matching);
        Assert.Equal((6, 6), (e.Score, e.MaxScore));
    }

    /// <summary>Turns up the cards pair by pair until all are matched.</summary>
    private static void PlayMatching(AppSession s, MatchingGameViewModel vm)
    {
        Play(s, () =>
        {
            // Takes the first unmatched card and the other card with the same PairId. Both are
            // card-list indexes, which line up with the on-screen Items order.
            var (i, j) = s.OnUi(() =>
            {
                var cards = vm.Cards.ToList();
                var a = cards.First(c => !c.Matched);
                return (cards.IndexOf(a), cards.FindIndex(c => c != a && c.PairId == a.PairId));
            });
            var items = Items(s);
            // Two taps per step turn up one pair. The loop ends once vm.Finished is set.
            s.Do(items[i]);
            s.Do(items[j]);
        }, () => vm.Finished);
    }

    [Fact]
    public void FindColorGamePlaysToTheResultPage()
    {
        using var s = Hub();
        var vm = Open<FindColorGameViewModel>(s, "找颜色", "FindColorGamePage");
        // The answer index is the position of the IsAnswer option in Options, which is also its
        // position among the screen items.
        Quiz(s, vm, v => v.Options.ToList().FindIndex(o => o.IsAnswer), v => v.Finished);
        Assert.Equal(8, Ended(s, GameType.FindColor).Score);
    }

    [Fact]
    public void ListenGamePlaysToTheResultPage()
    {
        using var s = Hub();
        var vm = Open<ListenGameViewModel>(s, "听音选物", "ListenGamePage");
        Quiz(s, vm, v => v.Options.ToList().FindIndex(o => o.IsAnswer), v => v.Finished);
        Assert.Equal(8, Ended(s, GameType.Listen).Score);
    }

    [Fact]
    public void MathGameNeedsTheNextButtonAfterEachRightAnswer()
    {
        using var s = Hub();
        var vm = Open<MathGameViewModel>(s, "算术乐园", "MathGamePage");
        Play(s, () =>
        {
            // Each step taps the right option, expects "答对啦！🌟", and moves on only through "下一题
            // ➡️".
            s.Do(Items(s)[s.OnUi(() => vm.Options.ToList().FindIndex(o => o.IsAnswer))]);
            Assert.Contains("答对啦！🌟", s.Screen);
            s.Do("下一题 ➡️");
        }, () => vm.Finished);
        Assert.Equal(8, Ended(s, GameType.Arithmetic).Score);
    }

    [Fact]
    public void MazeGameWalksTheChildToTheEnd()
    {
        using var s = Hub();
        // Easy is chosen before the tile is opened, so the maze uses the Easy size (13 in
        // DifficultyChosenOnTheHubSizesTheNextGames).
        s.Do("🌱 简单");
        var vm = Open<MazeGameViewModel>(s, "走迷宫", "MazeGamePage");
        // The way out, found over the passages; each step is a tap on the next cell.
        var path = s.OnUi(() =>
        {
            // Breadth-first search over the passages. from maps every reached cell to the cell it
            // was reached from; the start maps to itself. TryAdd both marks a cell visited and
            // records its parent, so no cell is queued twice.
            var from = new Dictionary<(int, int), (int, int)> { [vm.StartPos] = vm.StartPos };
            var queue = new Queue<(int R, int C)>(new[] { vm.StartPos });
            while (queue.Count > 0)
            {
                var (r, c) = queue.Dequeue();
                foreach (var n in new[] { (r + 1, c), (r - 1, c), (r, c + 1), (r, c - 1) })
                    if (vm.IsPassage(n.Item1, n.Item2) && from.TryAdd(n, (r, c))) queue.Enqueue(n);
            }
            var steps = new List<int>();
            // Lists the passage cells row by row, the order the tappable blank cells appear on
            // screen. A cell's tap index counts only the passages before it, not Dim*r+c.
            var passages = Enumerable.Range(0, vm.Dim * vm.Dim).Select(i => (i / vm.Dim, i % vm.Dim)).Where(p => vm.IsPassage(p.Item1, p.Item2)).ToList();
            // Walks back from End to StartPos, inserting at the front. The steps therefore run
            // from the first move to End and leave out the start cell. If End was never reached,
            // from[p] throws.
            for (var p = vm.End; p != vm.StartPos; p = from[p]) steps.Insert(0, passages.IndexOf(p));
            return steps;
        });
        var cells = s.Numbers("(tap) (blank)");
        // Shortens the driver's settle time for the many taps of the walk.
        s.Driver.Settle = TimeSpan.FromMilliseconds(20);
        foreach (var i in path) s.Do(cells[i]);
        var e = Ended(s, GameType.Maze);
        Assert.Equal((1, GameDifficulty.Easy), (e.Score, e.Difficulty));
    }

    [Fact]
    public void DoodleGameSavesAPngAndShowsTheResult()
    {
        using var s = Hub();
        Open<DoodleGameViewModel>(s, "快乐涂鸦", "DoodleGamePage");
        var canvas = s.Find("(graphics");
        // A canvas command with three coordinate pairs draws one stroke through those points. The
        // fifth blank tappable item is tapped before a second, two-point stroke.
        s.Do($"{canvas} 100 100 200 200 300 150");
        s.Do(s.Numbers("(tap) (blank)")[4]);
        s.Do($"{canvas} 400 300 500 350");
        // The answer "好的" is queued before the dialog that the save raises.
        s.Driver.QueueAnswer("好的");
        s.Do("💾 保存");
        s.Expect("RewardResultPage");
        Assert.Contains("完成并保存了一幅画", s.Screen);
        // The save must leave exactly one doodle_*.png in the Drawings folder under the session's
        // data folder.
        Assert.Single(Directory.GetFiles(Path.Combine(s.DataDir, "Drawings"), "doodle_*.png"));
    }

    [Fact]
    public void FishGameEndsWhenABigFishEatsThePlayer()
    {
        using var s = Hub();
        var vm = Open<FishGameViewModel>(s, "大鱼吃小鱼", "FishGamePage");
        var canvas = s.Find("(graphics");
        Play(s, () =>
        {
            // Each step taps at the largest other fish (largest R), steering the player into it,
            // then waits up to 300 ms for GameOver. Up to 100 steps are allowed.
            var big = s.OnUi(() => vm.Others.MaxBy(f => f.R)!);
            s.Do($"{canvas} {(int)big.X} {(int)big.Y}");
            s.Driver.WaitUntil(() => vm.GameOver, TimeSpan.FromMilliseconds(300));
        }, () => vm.GameOver, 100);
        var e = Ended(s, GameType.FishEat);
        Assert.Contains("条小鱼", s.Screen);
        // When the player is eaten, the recorded score must equal its MaxScore.
        Assert.Equal(e.Score, e.MaxScore);
    }

    [Fact]
    public void SudokuMarksAWrongDigitAndScoresOnlyFirstTryBlanks()
    {
        using var s = Hub();
        var vm = Open<SudokuGameViewModel>(s, "数独小游戏", "SudokuGamePage");
        // The solution is taken from the private _solution field, since only the cells are public.
        var solution = s.OnUi(() => (int[,])typeof(SudokuGameViewModel)
            .GetField("_solution", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(vm)!);
        // Keeps (cell index, row, column) for every cell that is not given, in cell order.
        var blanks = s.OnUi(() => vm.Cells.Select((c, i) => (i, c)).Where(x => !x.c.IsGiven).Select(x => (x.i, x.c.Row, x.c.Col)).ToList());
        // A given digit cannot be picked, so a digit then has nowhere to go.
        s.Do(Items(s)[s.OnUi(() => vm.Cells.ToList().FindIndex(c => c.IsGiven))]);
        s.Do(s.Find("[1]"));
        Assert.Contains("先点一个空格哦", s.Screen);
        var (i0, r0, c0) = blanks[0];
        s.Do(Items(s)[i0]);
        // For a solution digit v from 1 to 4, v % 4 + 1 is always another digit. For example 4
        // becomes 1 and 2 becomes 3, so this pick is wrong.
        s.Do(s.Find($"[{solution[r0, c0] % 4 + 1}]"));
        Assert.Contains("这个数字不对哦", s.Screen);
        Assert.True(s.OnUi(() => vm.Cells[i0].IsWrong));
        // 🧽 clears the wrong digit, and the counter must show 0 filled, so the wrong entry does
        // not count.
        s.Do("🧽");
        Assert.Contains($"第 0 / {blanks.Count} 格", s.Screen);
        // Fills every blank with its solution digit. The first blank already failed once, so the
        // expected score is blanks.Count - 1 out of blanks.Count.
        foreach (var (i, r, c) in blanks)
        {
            s.Do(Items(s)[i]);
            s.Do(s.Find($"[{solution[r, c]}]"));
        }
        var e = Ended(s, GameType.Sudoku);
        Assert.Equal((blanks.Count - 1, blanks.Count), (e.Score, e.MaxScore));
    }

    [Fact]
    public void DifficultyChosenOnTheHubSizesTheNextGames()
    {
        using var s = Hub();
        // Each tuple holds a hub button and what it should produce: counting rounds, counting
        // options, maze Dim and a minimum player fish radius. Easy gives 6, 3, 13 and at least 28;
        // Hard gives 10, 5, 21 and at least 20.
        foreach (var (button, rounds, options, dim, fish) in new[] { ("🌱 简单", 6, 3, 13, 28f), ("🔥 困难", 10, 5, 21, 20f) })
        {
            s.Do(button);
            var counting = Open<CountingGameViewModel>(s, "数一数", "CountingGamePage");
            Assert.Contains($"第 1 / {rounds} 题", s.Screen);
            Assert.Equal(options, s.OnUi(() => counting.Options.Count));
            s.Do("← 返回");
            var maze = Open<MazeGameViewModel>(s, "走迷宫", "MazeGamePage");
            Assert.Equal(dim, s.OnUi(() => maze.Dim));
            s.Do("← 返回");
            var fishGame = Open<FishGameViewModel>(s, "大鱼吃小鱼", "FishGamePage");
            Assert.True(s.OnUi(() => fishGame.Player.R) >= fish);
            // The fish page is left with the driver's back instead of a page button, and the hub
            // must follow.
            s.Do("back");
            s.Expect("GamesHubPage");
        }
        // The last button pressed, Hard, must persist in settings.
        Assert.Equal(GameDifficulty.Hard, s.Get<ISettingsService>().Current.Difficulty);
    }

    [Fact]
    public void HubFiltersTilesAndOpensTheLeaderboard()
    {
        using var s = Hub();
        // 36 tiles in all: 21 built-in under 🧩 内置 plus 15 web games under 🕹️ 网页.
        Assert.Equal(36, s.Numbers(" · ").Count);
        s.Do("🧩 内置");
        Assert.Equal(21, s.Numbers(" · ").Count);
        Assert.DoesNotContain("雷霆战机", s.Screen);
        s.Do("🕹️ 网页");
        Assert.Equal(15, s.Numbers(" · ").Count);
        Assert.DoesNotContain("看图识字", s.Screen);
        s.Do("🏆");
        s.Expect("LeaderboardPage");
    }

    [Fact]
    public void LeaderboardRanksEachPlayedGameByWeightedPoints()
    {
        using var s = Hub();
        var board = s.Get<ILeaderboardService>();
        // Scores are recorded straight into the service on the UI thread, without playing.
        s.Driver.OnUi(() =>
        {
            board.Record(new ScoreEntry { Game = GameType.Counting, Difficulty = GameDifficulty.Easy, Score = 6, MaxScore = 6, Date = new DateTime(2026, 3, 1) });
            board.Record(new ScoreEntry { Game = GameType.Counting, Difficulty = GameDifficulty.Hard, Score = 5, MaxScore = 10, Date = new DateTime(2026, 3, 2) });
            board.Record(new ScoreEntry { Game = GameType.Maze, Difficulty = GameDifficulty.Medium, Score = 1, MaxScore = 1, Date = new DateTime(2026, 3, 3) });
        });
        s.Do("🏆");
        s.Expect("LeaderboardPage");
        var screen = s.Screen;
        Assert.Contains("🏆 小星星 的荣耀榜", screen);
        // Only games that have records appear on the board.
        Assert.DoesNotContain("看图识字", screen);
        // Hard 5/10 is worth 15 points and beats Easy 6/6 (6 points).
        Assert.Matches(@"数一数[\s\S]*🥇[\s\S]*困难[\s\S]*5 / 10[\s\S]*03/02[\s\S]*🥈[\s\S]*简单[\s\S]*6 / 6[\s\S]*走迷宫[\s\S]*1 / 1", screen);
    }

    [Fact]
    public void ResultPageReplaysAndEveryLaterEndShowsItAgain()
    {
        using var s = Hub();
        var vm = Open<MatchingGameViewModel>(s, "拼图配对", "MatchingGamePage");
        PlayMatching(s, vm);
        s.Expect("RewardResultPage");
        // One matching win is worth +2 stars.
        Assert.Contains("+2 颗星星", s.Screen);
        s.Do("🔁 再来一局");
        s.Expect("MatchingGamePage");
        // The replay reuses the same view model, which is why vm is passed to PlayMatching again.
        Assert.Contains("已配对 0 / 6", s.Screen);
        PlayMatching(s, vm);
        s.Expect("RewardResultPage");
        // Closed with ✕, then played again from the game's own button: that end shows the result too.
        s.Do("✕");
        s.Expect("MatchingGamePage");
        s.Do("🔄 再玩一次");
        PlayMatching(s, vm);
        s.Expect("RewardResultPage");
        s.Do("🌟 我的星星");
        s.Expect("StarBoardPage");
        s.Do("back");
        s.Expect("RewardResultPage");
        s.Do("🎮 回小游戏");
        s.Expect("GamesHubPage");
        // Three finished games leave three Matching entries.
        Assert.Equal(3, s.Get<ILeaderboardService>().GetTop(GameType.Matching).Count);
    }

    [Fact]
    public void StarBoardListsTheGameAndResetsOnlyWhenConfirmed()
    {
        using var s = Hub();
        PlayMatching(s, Open<MatchingGameViewModel>(s, "拼图配对", "MatchingGamePage"));
        s.Expect("RewardResultPage");
        s.Do("🌟 我的星星");
        s.Expect("StarBoardPage");
        Assert.Contains("拼图配对", s.Screen);
        // "算了" declines the reset, so the total must stay above zero. "清空" then confirms it, which
        // empties both the total and the recent list.
        s.Driver.QueueAnswer("算了");
        s.Do("🔁 清空记录");
        Assert.True(s.OnUi(() => StarCenter.Total) > 0);
        s.Driver.QueueAnswer("清空");
        s.Do("🔁 清空记录");
        Assert.Contains("还没有记录", s.Screen);
        Assert.Equal((0, 0), s.OnUi(() => (StarCenter.Total, StarCenter.Recent(5).Count)));
    }

    [Fact]
    public void PlaylandExtractsLoadsReloadsAndGoesBack()
    {
        using var s = Hub();
        s.Do("🕹️ 网页");
        s.Do(s.Find(" · 欢乐五子棋"));
        s.Expect("PlaylandPage");
        var file = Path.Combine(s.DataDir, "playland", "pages", "gomoku.html");
        // Opening a web game extracts all 15 pages into playland/pages under the data folder, one
        // for each web tile.
        Assert.True(File.Exists(file));
        Assert.Equal(15, Directory.GetFiles(Path.GetDirectoryName(file)!, "*.html").Length);
        Assert.Contains($"(web) {new Uri(file).AbsoluteUri} «欢乐五子棋»", s.Screen);
        var loads = 0;
        // Navigated is counted only after this subscription, so 🔄 must raise exactly one new load.
        s.Driver.OnUi(() => s.Driver.CurrentPage!.FindByName<WebView>("GameView").Navigated += (_, _) => loads++);
        s.Do("🔄");
        Assert.Equal(1, loads);
        s.Do("← 返回");
        s.Expect("GamesHubPage");
    }

    [Fact]
    public void GamePageLocksOutWhenTodaysTimeRunsOut()
    {
        using var s = Hub();
        Open<CountingGameViewModel>(s, "数一数", "CountingGamePage");
        // Writes today's used-time key with a value far above the 3600 used in LearningTests. The
        // open game page then gives way to LockoutPage.
        s.Driver.OnUi(() => Preferences.Default.Set("kids_used_" + DateTime.Now.ToString("yyyyMMdd"), 1e7));
        s.Expect("LockoutPage");
    }
}
