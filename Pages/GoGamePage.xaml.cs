using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 围棋小课堂。
///
/// 9×9 的小棋盘，规则完整（气、提子、禁入点），电脑做对手。
/// 点「数子」就结束对局，按数子定胜负。
/// </summary>
public partial class GoGamePage : ContentPage
{
    private readonly GoEngine _engine = new();
    private readonly GoBoardDrawable _drawable = new();
    private readonly KidsSafeDesktop.Models.GameDifficulty _difficulty;
    private bool _thinking;
    private bool _rewarded;
    private bool _alive = true;

    public GoGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        try
        {
            // Any failure reading settings falls back to Medium difficulty.
            _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        }
        catch
        {
            _difficulty = GameDifficulty.Medium;
        }

        _drawable.Engine = _engine;
        Board.Drawable = _drawable;
        UpdateUi();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _alive = true;
        if (!_thinking && !_engine.Finished && _engine.Turn != StoneColor.Black)
        {
            _ = ComputerTurnAsync();
        }
        _ = ShowRulesOnceAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _alive = false;
    }

    /// <summary>围棋规则多，第一次进来给一个简短的小教程。</summary>
    private async Task ShowRulesOnceAsync()
    {
        try
        {
            if (Preferences.Get("go_rules_seen", false)) return;
            // The flag is saved before the alert, so the tutorial is never offered again even if
            // showing it fails.
            Preferences.Set("go_rules_seen", true);

            await DisplayAlert(
                "围棋怎么玩",
                "你执黑棋，先下。点棋盘上的交叉点就能落子。\n\n" +
                "• 棋子上下左右连在一起，周围空着的点就是它的「气」\n" +
                "• 把对方一块棋的气全堵住，就能把它提掉\n" +
                "• 自己下下去就没气的地方不能下（禁入点）\n" +
                "• 下完点「🏁 数子」，谁占的地方多谁赢\n\n" +
                "小提示：先占角，再围边，最后才去中间。",
                "开始下棋");
        }
        catch (Exception)
        {
        }
    }

    private void OnBoardHostSizeChanged(object? sender, EventArgs e)
    {
        if (Board.Width > 0 && Board.Height > 0)
        {
            Board.Invalidate();
        }
    }

    private async void OnBoardTap(object? sender, TouchEventArgs e)
    {
        // Taps are ignored while the computer is moving, after the game ends, and when it is not
        // Black's turn.
        if (!_alive || _thinking || _engine.Finished) return;
        if (_engine.Turn != StoneColor.Black) return;
        if (e.Touches.Length == 0) return;

        var p = e.Touches[0];
        var (cell, ox, oy, _) = GoBoardDrawable.Measure((float)Board.Width, (float)Board.Height);
        if (cell <= 0) return;

        // 找最近的交叉点，离得太远的点击不算。
        var col = (int)Math.Round((p.X - ox) / cell);
        var row = (int)Math.Round((p.Y - oy) / cell);
        if (row < 0 || row >= GoEngine.Size || col < 0 || col >= GoEngine.Size) return;
        var gx = ox + col * cell;
        var gy = oy + row * cell;
        // The tap must land within 0.62 of a cell from the intersection on each axis. With cell =
        // 40, that is 24.8 px, so taps far from any point are ignored.
        if (Math.Abs(p.X - gx) > cell * 0.62 || Math.Abs(p.Y - gy) > cell * 0.62) return;

        var result = _engine.Play(row, col);
        switch (result)
        {
            case GoMoveResult.Occupied:
                StatusLabel.Text = "这里已经有棋子啦，换一个点试试～";
                return;
            case GoMoveResult.Suicide:
                StatusLabel.Text = "下这里会被吃掉，换个地方吧～";
                return;
            case GoMoveResult.Ko:
                StatusLabel.Text = "打劫！不能马上提回来，先下别处～";
                return;
            case GoMoveResult.Finished:
                return;
        }

        PlaySound(false);
        UpdateUi();
        await ComputerTurnAsync();
    }

    private async Task ComputerTurnAsync()
    {
        if (!_alive || _engine.Finished) return;

        _thinking = true;
        UpdateUi();

        // 停一下，让电脑「想一想」，孩子也能看清对手在做什么。
        await Task.Delay(_difficulty == GameDifficulty.Easy ? 560 : 430);
        // The page may have been left during the delay. Stop here without playing and clear
        // _thinking; OnAppearing starts the computer's turn again.
        if (!_alive)
        {
            _thinking = false;
            return;
        }

        var move = GoAi.ChooseMove(_engine, _difficulty);
        if (move is (var row, var col))
        {
            // If the engine rejects the AI's chosen point, the computer passes instead, so the
            // turn always comes back to the child.
            if (_engine.Play(row, col) != GoMoveResult.Ok)
            {
                _engine.Pass();
            }
        }
        else
        {
            _engine.Pass();
        }

        _thinking = false;

        if (_engine.Finished)
        {
            ShowResult();
        }
        else
        {
            UpdateUi();
        }
    }

    private void OnUndo(object? sender, EventArgs e)
    {
        // Undo is blocked while the computer's move is pending, so the history cannot change
        // underneath it.
        if (_thinking) return;
        if (!_engine.Undo()) return;

        // 连同电脑的那一手一起退回，轮到你重新下。
        if (_engine.Turn != StoneColor.Black && _engine.CanUndo)
        {
            _engine.Undo();
        }

        ResultLayer.IsVisible = false;
        UpdateUi();
        StatusLabel.Text = _engine.MoveCount == 0 ? "轮到你啦，你执黑先行" : "已经退回来啦，重新想一步～";
    }

    private void OnRestart(object? sender, EventArgs e)
    {
        if (_thinking) return;
        ResultLayer.IsVisible = false;
        _rewarded = false;

        // Undoing every move brings back the empty starting board and resets the capture counts
        // kept by the engine.
        while (_engine.CanUndo)
        {
            _engine.Undo();
        }

        UpdateUi();
        StatusLabel.Text = "新的一局开始，你执黑先行";
    }

    private void OnCountScore(object? sender, EventArgs e)
    {
        if (_thinking) return;

        // 还没下几手就数子会得到 0:0，太没意思了。
        if (!_engine.Finished)
        {
            // With fewer than 2 moves, counting is refused and play continues.
            if (_engine.MoveCount < 2)
            {
                StatusLabel.Text = "先下几手棋，再来数子吧～";
                return;
            }

            // Both sides pass so the engine sees a finished position before the area count.
            // ShowResult is called afterward even if the engine is not yet Finished.
            _engine.Pass();
            _engine.Pass();
        }

        ShowResult();
    }

    private void UpdateUi()
    {
        MoveLabel.Text = $"第 {_engine.MoveCount} 手";
        CaptureLabel.Text = $"提子 黑 {_engine.CapturedByBlack} : 白 {_engine.CapturedByWhite}";

        UndoBtn.IsEnabled = _engine.CanUndo && !_thinking;

        if (_engine.Finished)
        {
            StatusLabel.Text = "对局结束";
        }
        else if (_thinking)
        {
            StatusLabel.Text = "电脑正在思考…";
        }
        else
        {
            StatusLabel.Text = _engine.Turn == StoneColor.Black ? "轮到你啦（你执黑）" : "轮到白棋";
        }

        Board.Invalidate();
    }

    private void ShowResult()
    {
        var (black, white) = _engine.AreaScore();
        var diff = black - white;

        ResultTitle.Text = diff > 0 ? "🎉 你赢啦！" : diff < 0 ? "电脑赢了这一局" : "平局！";
        ResultScore.Text = $"黑棋 {black} 子　·　白棋 {white} 子\n相差 {Math.Abs(diff)} 子";
        ResultTip.Text = diff > 0
            ? "你围的地盘比电脑多。想再试试别的开局吗？"
            : diff < 0
                ? "电脑多围了几个点。试着先占角、把角上的空地围起来，下次就能赢回来。"
                : "一人一半，正好平手。再来一局分个胜负吧！";

        ResultLayer.IsVisible = true;
        PlaySound(true);
        UpdateUi();
        _ = RewardForGoAsync(diff, black, white);
    }

    /// <summary>一局结束后给星星：赢得越多星越多，平局和输了也有星星。</summary>
    private async Task RewardForGoAsync(int diff, int black, int white)
    {
        // This guard stops one finished game from paying stars twice. It is cleared by restart and
        // by the reward's replay callback.
        if (_rewarded) return;
        _rewarded = true;
        ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
        {
            Game = GameType.Go, Difficulty = _difficulty, Score = black, MaxScore = GoEngine.Size * GoEngine.Size,
            Date = DateTime.Now, Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
        });

        // 等一会儿，孩子先看看结果（几手棋、多围了几子）。
        await Task.Delay(900);

        // Stars by margin: diff 12 gives 5, 3 gives 4, 0 gives 3, -7 gives 3, -15 gives 2. A draw
        // and a loss by up to 10 both give 3.
        var stars = diff >= 10 ? 5
            : diff > 0 ? 4
            : diff == 0 ? 3
            : diff >= -10 ? 3
            : 2;

        var goGame = KidsSafeDesktop.Models.GameCatalog.All.First(g => g.Type == KidsSafeDesktop.Models.GameType.Go);
        var message = diff > 0
            ? "你守住了自己的地盘，还吃掉了对方的子。围棋赢在耐心，你做到了。"
            : diff < 0
                ? "电脑多围了几个点。先占角、再守边，下次就能赢回来。"
                : "平局说明你和电脑实力相当，再来一局就有胜负了。";

        await RewardWatcher.ShowForGameAsync(
            this,
            goGame,
            stars,
            $"黑棋 {black} 子 · 白棋 {white} 子",
            message,
            () =>
            {
                OnRestart(this, EventArgs.Empty);
                // OnRestart already clears the flag. It is cleared again here after the restart
                // inside the reward callback.
                _rewarded = false;
                return Task.CompletedTask;
            });
    }

    private static void PlaySound(bool win)
    {
        try
        {
            var sound = ServiceProvider.Get<ISoundService>();
            if (win) sound.PlayWin();
            else sound.PlayClick();
        }
        catch
        {
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
