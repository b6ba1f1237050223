using System.Text.RegularExpressions;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Pages;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Tests;

/// <summary>
/// Built-in games reached from Home → 游戏乐园: literacy and quizzes, typing, whack-a-mole, balloons,
/// Go, mind reading, Tetris and link match, each played to its end as a child taps.
/// </summary>
public class MoreGamesTests
{
    /// <summary>Home → 游戏乐园 → the game's tile (optionally after picking a difficulty in the hub).</summary>
    private static AppSession Open(string tile, string page, string? difficulty = null)
    {
        var s = AppSession.AtHome();
        s.Do("游戏乐园");
        s.Expect("GamesHubPage");
        if (difficulty != null) s.Do(difficulty);
        s.Do(tile);
        s.Expect(page);
        return s;
    }

    private static T Vm<T>(AppSession s) => s.OnUi(() => (T)s.Driver.CurrentPage!.BindingContext);

    /// <summary>The end reached RewardWatcher's result page and the leaderboard holds the one score.</summary>
    private static ScoreEntry Ended(AppSession s, GameType game)
    {
        s.Expect("RewardResultPage", 10);
        Assert.Empty(s.Driver.Errors);
        return Assert.Single(s.Get<ILeaderboardService>().GetTop(game));
    }

    /// <summary>Taps the right answer (read off the view model, as a child who knows it) until the round ends.</summary>
    private static void PlayRight(AppSession s, Func<bool> finished, Func<string> answer, string? next = null, bool typed = false)
    {
        for (var i = 0; i < 40 && !s.OnUi(finished); i++)
        {
            if (typed) s.Do($"{s.Find("(entry)")} = {s.OnUi(answer)}");
            else Choose(s, answer);
            if (next != null) s.Do(next);
        }
        Assert.True(s.OnUi(finished), s.Screen);
    }

    /// <summary>Taps the option (button or list item) whose text is the one given.</summary>
    private static void Choose(AppSession s, Func<string> option)
    {
        var text = s.OnUi(option);
        var line = Regex.Match(s.Screen, $@"^\s*(\d+)\s+(?:• |\[)?{Regex.Escape(text)}\]?$", RegexOptions.Multiline);
        Assert.True(line.Success, $"no option «{text}» on screen:\n{s.Screen}");
        Assert.Equal("", s.Do(line.Groups[1].Value));
    }

    private static void See(AppSession s, string text) =>
        Assert.True(SpinWait.SpinUntil(() => s.Screen.Contains(text), 10000), $"no «{text}» on screen:\n{s.Screen}");

    private static string Tap(AppSession s, string graphics, float x, float y) =>
        s.Do(FormattableString.Invariant($"{s.Find(graphics)} {x:0.#} {y:0.#}"));

    [Fact]
    public void HappyLiteracyPlaysToAFullScore()
    {
        using var s = Open("开心识字", "HappyLiteracyPage");
        var vm = Vm<HappyLiteracyViewModel>(s);
        PlayRight(s, () => vm.Finished, () => vm.Options.First(o => o.IsAnswer).Display);
        var e = Ended(s, GameType.HappyLiteracy);
        Assert.Equal((8, 8, GameDifficulty.Medium), (e.Score, e.MaxScore, e.Difficulty));
    }

    [Fact]
    public void PinyinLiteracyPlaysToAFullScore()
    {
        using var s = Open("拼音识字", "PinyinLiteracyPage");
        var vm = Vm<PinyinLiteracyViewModel>(s);
        PlayRight(s, () => vm.Finished, () => vm.Options.First(o => o.IsAnswer).Display);
        var e = Ended(s, GameType.PinyinLiteracy);
        Assert.Equal(e.MaxScore, e.Score);
    }

    [Fact]
    public void EncyclopediaQuizPlaysToAFullScore()
    {
        using var s = Open("百科问答", "EncyclopediaQuizGamePage");
        var vm = Vm<EncyclopediaQuizViewModel>(s);
        PlayRight(s, () => vm.Finished, () => vm.Options.First(o => o.IsAnswer).Text, "➡️ 下一题");
        var e = Ended(s, GameType.EncyclopediaQuiz);
        Assert.Equal(e.MaxScore, e.Score);
        s.Do("🔁 再来一局"); // the reward page's replay deals a new round onto the page's own buttons
        s.Expect("EncyclopediaQuizGamePage");
        Choose(s, () => vm.Options.First(o => o.IsAnswer).Text);
        Assert.Equal(("⭐ 1", "第 1 / 8 题"), s.OnUi(() => (vm.ScoreText, vm.ProgressText)));
    }

    [Fact]
    public void SafetyQuizPlaysToAFullScore()
    {
        using var s = Open("安全小问答", "SafetyQuizGamePage");
        var vm = Vm<SafetyQuizGameViewModel>(s);
        PlayRight(s, () => vm.Finished, () => vm.Options.First(o => o.IsAnswer).Text, "下一题 ➡️");
        var e = Ended(s, GameType.SafetyQuiz);
        Assert.Equal(e.MaxScore, e.Score);
    }

    [Fact]
    public void TypingGamePlaysToAFullScore()
    {
        using var s = Open("打字游戏", "TypingGamePage");
        var vm = Vm<TypingGameViewModel>(s);
        PlayRight(s, () => vm.Finished, () => vm.CurrentWord, typed: true);
        Assert.Contains("全部打对啦", s.Screen);
        var e = Ended(s, GameType.Typing);
        Assert.Equal(e.MaxScore, e.Score);
    }

    /// <summary>
    /// A wrong pick shows feedback and scores nothing: literacy games keep the card open for
    /// another try, the encyclopedia shows the answer and moves on, the safety quiz lets the child
    /// find the answer without a point, typing shows the spelling and moves on.
    /// </summary>
    [Fact]
    public void WrongAnswersShowFeedbackAndScoreNothing()
    {
        using var s = Open("开心识字", "HappyLiteracyPage");
        void Next(string tile, string page) { s.Do("← 返回"); s.Expect("GamesHubPage"); s.Do(tile); s.Expect(page); }

        var happy = Vm<HappyLiteracyViewModel>(s);
        Choose(s, () => happy.Options.First(o => !o.IsAnswer).Display);
        Assert.Contains("再看看～", s.Screen);
        Choose(s, () => happy.Options.First(o => o.IsAnswer).Display);
        Assert.Equal(("⭐ 1", "第 2 / 8 张"), s.OnUi(() => (happy.ScoreText, happy.ProgressText)));

        Next("拼音识字", "PinyinLiteracyPage");
        var pinyin = Vm<PinyinLiteracyViewModel>(s);
        Choose(s, () => pinyin.Options.First(o => !o.IsAnswer).Display);
        Assert.Contains("不对哦", s.Screen);
        Assert.Equal(("⭐ 0", "第 1 / 8 个"), s.OnUi(() => (pinyin.ScoreText, pinyin.ProgressText)));

        Next("百科问答", "EncyclopediaQuizGamePage");
        var quiz = Vm<EncyclopediaQuizViewModel>(s);
        Choose(s, () => quiz.Options.First(o => !o.IsAnswer).Text);
        Assert.Contains("再想想～", s.Screen);
        s.Do("➡️ 下一题");
        Assert.Equal(("⭐ 0", "第 2 / 8 题"), s.OnUi(() => (quiz.ScoreText, quiz.ProgressText)));

        Next("安全小问答", "SafetyQuizGamePage");
        var safety = Vm<SafetyQuizGameViewModel>(s);
        Choose(s, () => safety.Options.First(o => !o.IsAnswer).Text);
        Assert.Contains("再想想～", s.Screen);
        Choose(s, () => safety.Options.First(o => o.IsAnswer).Text);
        Assert.Contains("找到啦", s.Screen);
        Assert.Equal("⭐ 0", s.OnUi(() => safety.ScoreText));

        Next("打字游戏", "TypingGamePage");
        var typing = Vm<TypingGameViewModel>(s);
        var word = s.OnUi(() => typing.CurrentWord);
        s.Do($"{s.Find("(entry)")} = {word}x");
        Assert.True(s.Driver.WaitUntil(() => typing.ProgressText.StartsWith("第 2 ")), s.Screen);
        Assert.Equal("⭐ 0", s.OnUi(() => typing.ScoreText));
    }

    [Fact]
    public void WhackMoleScoresATapOnAMoleAndEndsWhenTimeIsUp()
    {
        using var s = Open("打地鼠", "WhackMoleGamePage");
        var vm = Vm<WhackMoleGameViewModel>(s);
        for (var i = 0; i < 20 && s.OnUi(() => vm.ScoreText) == "💥 0"; i++)
        {
            s.Driver.WaitUntil(() => vm.Moles.Any(m => m.State == MoleState.Up));
            var (x, y) = s.OnUi(() => vm.Moles.Where(m => m.State == MoleState.Up).Select(m => (m.X, m.Y)).FirstOrDefault());
            Tap(s, "WhackMoleDrawable", x, y);
        }
        Assert.Equal("💥 1", s.OnUi(() => vm.ScoreText));
        s.Driver.OnUi(() => vm.Update(60f)); // the rest of the minute in one step
        Assert.Equal(1, Ended(s, GameType.WhackMole).Score);
    }

    [Fact]
    public void BalloonPopsATappedBalloonAndEndsWhenTimeIsUp()
    {
        using var s = Open("欢乐打气球", "BalloonGamePage");
        var vm = Vm<BalloonGameViewModel>(s);
        var height = s.OnUi(() => (float)((BalloonGamePage)s.Driver.CurrentPage!).Height);
        for (var i = 0; i < 20 && s.OnUi(() => vm.ScoreText) == "🎈 0"; i++)
        {
            s.Driver.WaitUntil(() => vm.Balloons.Any(b => !b.Popped && b.Y < height * 0.6f));
            var (x, y) = s.OnUi(() => vm.Balloons.Where(b => !b.Popped).Select(b => (b.X, b.Y + b.Vy * 0.05f)).FirstOrDefault());
            Tap(s, "BalloonDrawable", x, y);
        }
        Assert.Equal("🎈 1", s.OnUi(() => vm.ScoreText));
        s.Driver.OnUi(() => vm.Update(60f));
        Assert.Equal(1, Ended(s, GameType.Balloon).Score);
    }

    [Fact]
    public void GoPlaysAgainstTheComputerAndCountsTheBoard()
    {
        using var s = Open("围棋小课堂", "GoGamePage");
        s.Do("开始下棋"); // the first-time rules
        var (cell, left, top) = s.OnUi(() =>
        {
            var board = ((GoGamePage)s.Driver.CurrentPage!).FindByName<GraphicsView>("Board");
            var (c, l, t, _) = GoBoardDrawable.Measure((float)board.Width, (float)board.Height);
            return (c, l, t);
        });
        Tap(s, "GoBoardDrawable", left + 2 * cell, top + 2 * cell);
        Assert.Contains("第 2 手", s.Screen); // the computer answered
        s.Do("🏁 数子");
        Assert.Contains("黑棋", s.Screen);
        var e = Ended(s, GameType.Go);
        Assert.True(e.Score >= 1 && e.MaxScore == 81, $"{e.Score}/{e.MaxScore}");
    }

    [Fact]
    public void GoEngineCapturesAndRefusesSuicideAndKo()
    {
        var go = new GoEngine();
        // Black walls in a white stone at (1,1) that white's own stones surround on the right.
        foreach (var (r, c) in new[] { (0, 1), (0, 2), (1, 0), (1, 3), (2, 1), (2, 2), (8, 8), (1, 1) })
            Assert.Equal(GoMoveResult.Ok, go.Play(r, c));
        Assert.Equal(GoMoveResult.Ok, go.Play(1, 2));
        Assert.Equal((1, GoEngine.Empty), (go.CapturedByBlack, go.At(1, 1)));
        Assert.Equal(GoMoveResult.Ko, go.Play(1, 1));          // no immediate retake
        Assert.Equal(GoMoveResult.Suicide, go.Play(0, 0));     // no liberties, captures nothing
        Assert.Equal(GoMoveResult.Occupied, go.Play(1, 2));
        Assert.Equal(GoEngine.White, go.Turn);
        Assert.Equal(GoMoveResult.Ok, go.Play(8, 0));
        Assert.Equal(GoMoveResult.Ok, go.Play(7, 8));
        Assert.Equal(GoMoveResult.Ok, go.Play(1, 1));          // after a move elsewhere the ko may be retaken
        Assert.Equal((1, GoEngine.Empty), (go.CapturedByWhite, go.At(1, 2)));
    }

    [Fact]
    public void MindReadFindsTheNumberAndSaysSoWhenAnswersCannotFit()
    {
        using var s = Open("心灵感应魔法", "MindReadGamePage");
        s.Do("✨ 我想好了，开始");
        for (var i = 0; i < 6; i++) s.Do("不在 ❌");
        See(s, "六张卡片你都说「不在」");
        s.Do("← 返回");
        s.Expect("GamesHubPage");
        s.Do("心灵感应魔法");
        s.Do("✨ 我想好了，开始");
        for (var i = 0; i < 6; i++) s.Do("不在 ❌");
        See(s, "六张卡片你都说「不在」");
        s.Do("🔄 再试一次");
        s.Do("✨ 我想好了，开始");
        for (var i = 0; i < 6; i++)
            s.Do(Regex.IsMatch(s.Screen, @"^\s*\d+\s+42$", RegexOptions.Multiline) ? "在 ✅" : "不在 ❌");
        See(s, "背对我的");
        Assert.Matches(@"\n\s*\d+\s+42\n", s.Screen);
        s.Do("好了");
        s.Expect("RewardResultPage");
        Assert.Contains("读到了 42", s.Screen);
    }

    [Fact]
    public void TetrisStacksToTheTopAndEnds()
    {
        using var s = Open("俄罗斯方块", "TetrisGamePage");
        var vm = Vm<TetrisGameViewModel>(s);
        for (var i = 0; i < 40 && !s.OnUi(() => vm.GameOver); i++) s.Do("⤓ 直接落下");
        Assert.True(Ended(s, GameType.Tetris).Score > 0);
    }

    [Fact]
    public void TetrisClearsAFullLineAndEndsWhenANewPieceCannotEnter()
    {
        using var s = Open("俄罗斯方块", "TetrisGamePage");
        s.Driver.OnUi(() =>
        {
            var vm = new TetrisGameViewModel();
            vm.Start();
            // Fill the bottom row except where the falling piece's lowest cells will land.
            var bottom = Enumerable.Range(0, 4).Last(r => Enumerable.Range(0, 4).Any(c => vm.Piece[r, c] != 0));
            for (var c = 0; c < 10; c++)
                if (c < vm.PieceX || c >= vm.PieceX + 4 || vm.Piece[bottom, c - vm.PieceX] == 0) vm.Board[19, c] = 9;
            vm.HardDrop();
            Assert.Equal(1, vm.Lines);
            Assert.DoesNotContain(9, Enumerable.Range(0, 10).Select(c => vm.Board[19, c]));
            Assert.False(vm.GameOver);
            // A stack up to row 2 (never a full row): the next piece lands on it and the one after cannot enter.
            for (var r = 2; r < 20; r++)
                for (var c = 1; c < 10; c++) vm.Board[r, c] = 9;
            vm.HardDrop();
            Assert.True(vm.GameOver);
            Assert.Contains("消了 1 行", vm.ResultText);
        });
    }

    [Fact]
    public void LinkMatchClearsTheEasyBoardPairByPair()
    {
        using var s = Open("连连看", "LinkMatchGamePage", "🌱 简单");
        var vm = Vm<LinkMatchGameViewModel>(s);
        Assert.Equal((4, 4), (vm.Rows, vm.Cols));
        for (var i = 0; i < 20 && !s.OnUi(() => vm.Finished); i++)
        {
            s.Do("💡 提示");
            var hinted = s.OnUi(() => vm.Tiles.Where(t => !t.Removed).Select((t, n) => (t.Hint, n)).Where(p => p.Hint).Select(p => p.n).ToList());
            if (hinted.Count == 0) s.Do("🔀 洗牌"); // what a child does when no pair links
            var tiles = s.Numbers("(tap)");
            foreach (var n in hinted) s.Do(tiles[n]);
        }
        Assert.Contains("全部连光啦", s.Screen);
        Assert.Equal(8, Ended(s, GameType.LinkMatch).Score);
    }
}
