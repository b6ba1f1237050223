/*
 * A six-round listening game: each round picks one of nine cells at random and announces the
 * round. It then plays a tone every 1.2 seconds whose pitch gives the row and whose left/right
 * placement gives the column, until the player taps that cell. The _locked flag gates both taps
 * and beeps, and it stays set while speech plays and after a correct answer. A correct tap counts
 * a hit and, after a pause, starts the next round. After the sixth round a result layer rates the
 * score, and replay restarts from round one.
 */
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 「声音寻宝」——听提示音，找出声音所在的九宫格，共 6 题，答对得分。
/// </summary>
public partial class SoundTreasureGamePage : ContentPage
{
    private const int Rounds = 6;

    private readonly ISoundService _sound = ServiceProvider.Get<ISoundService>();
    private readonly Random _rnd = new();
    private readonly Border[] _cells = new Border[9];
    private int _round;
    private int _hits;
    /// <summary>
    /// -1 means no active target; taps and the replay button check it before acting.
    /// </summary>
    private int _target = -1;
    private bool _locked = true;
    private bool _started;
    private IDispatcherTimer? _timer;

    private static readonly string[] DirNames =
        { "左上", "上面", "右上", "左边", "中间", "右边", "左下", "下面", "右下" };

    // The tone tells the cell: its row by pitch (top high, bottom low), its column by the ear it
    // is heard in (left, both, right).
    private static readonly double[] RowPitch = { 1174.66, 880, 659.25 };

    public SoundTreasureGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        BuildBoard();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing can run again when returning to this page, so the first round starts only
        // once.
        if (_started) return;
        _started = true;
        BeginRound();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        StopBeep();
        _locked = true;
    }

    private void BuildBoard()
    {
        for (int i = 0; i < 9; i++)
        {
            // Copied per iteration so each tap handler keeps its own cell index.
            int idx = i;
            var dot = new Label
            {
                Text = (i + 1).ToString(),
                FontSize = 34,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#3949AB"),
                HorizontalOptions = LayoutOptions.Center
            };
            var dir = new Label
            {
                Text = DirNames[i],
                FontSize = 13,
                TextColor = Color.FromArgb("#7986CB"),
                HorizontalOptions = LayoutOptions.Center
            };
            var cell = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 22 },
                Stroke = new SolidColorBrush(Color.FromArgb("#9FA8DA")),
                StrokeThickness = 3, Margin = new Thickness(5), BackgroundColor = Colors.White,
                MinimumHeightRequest = 96,
                Content = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { dot, dir } }
            };
            SemanticProperties.SetDescription(cell, $"第 {i + 1} 格，{DirNames[i]}");
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (_, _) => await OnCellAsync(idx);
            cell.GestureRecognizers.Add(tap);
            // Row is i / 3 and column is i % 3, matching the DirNames order; for example, i = 5
            // lands in row 1, column 2 (右边).
            Grid.SetRow(cell, i / 3);
            Grid.SetColumn(cell, i % 3);
            Board.Children.Add(cell);
            _cells[i] = cell;
        }
    }

    private async void BeginRound()
    {
        // Every round ends by calling back here, so reaching Rounds ends the game instead of
        // starting round seven.
        if (_round >= Rounds) { await FinishAsync(); return; }

        _round++;
        ProgressLabel.Text = $"第 {_round} / {Rounds} 题";
        FeedbackLabel.Text = "🔊 正在播放…";
        ResetCells();

        _target = _rnd.Next(9);
        _locked = true;
        await SayShortAsync($"第{_round}题。听，声音在哪一格");
        // If the page was left while the prompt was speaking, the round stays locked and no
        // beeping starts.
        if (!IsLoaded) return;

        _locked = false;
        StartBeep();
    }

    private async Task OnCellAsync(int idx)
    {
        // A wrong tap leaves the round unlocked, so the player can keep guessing until they hit
        // the target.
        if (_locked || _target < 0) return;

        if (idx == _target)
        {
            _locked = true;
            StopBeep();
            _hits++;
            // 星光上行
            _sound.PlayNotes((523.25, 110), (783.99, 110), (1046.50, 220));
            A11y.Success();
            _cells[idx].BackgroundColor = Color.FromArgb("#A5D6A7");
            FeedbackLabel.Text = "✅ 找到了！在" + DirNames[idx];
            await SayShortAsync("找到了，在" + DirNames[idx]);
            if (!IsLoaded) return;
            await Task.Delay(500);
            BeginRound();
        }
        else
        {
            _sound.PlayNotes((196, 260));
            A11y.Fail();
            A11y.FlashAsync(_cells[idx], Color.FromArgb("#FFCDD2"), 260);
            FeedbackLabel.Text = "再听一听，声音在别的地方";
            await SayShortAsync("再听一听");
        }
    }

    private void StartBeep()
    {
        // Stopping any existing timer first keeps two timers from beeping at once.
        StopBeep();
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1200);
        _timer.Tick += (_, _) => BeepNow();
        _timer.Start();
        BeepNow();
    }

    private void BeepNow()
    {
        if (_locked) return;
        // Column 0, 1 and 2 become a pan of -1, 0 and +1, and the row picks the pitch; target 5
        // plays 880 Hz at pan +1.
        _sound.PlayNotesAt(_target % 3 - 1, (RowPitch[_target / 3], 200));
    }

    private void StopBeep()
    {
        // Clearing the field lets the next StartBeep create a fresh timer.
        try { _timer?.Stop(); _timer = null; } catch { }
    }

    private void ResetCells()
    {
        foreach (var c in _cells)
            if (c != null) c.BackgroundColor = Colors.White;
    }

    private static async Task SayShortAsync(string text)
    {
        // Speech is awaited for at most 2.6 seconds, so a slow speech call cannot hold up the
        // game, and its errors are ignored.
        try { await Task.WhenAny(A11y.SayAsync(text), Task.Delay(2600)); } catch { }
    }

    private async Task FinishAsync()
    {
        StopBeep();
        _locked = true;
        _target = -1;

        ResultLayer.IsVisible = true;
        // Five or six hits give the top message, three or four the middle one, and zero to two the
        // last.
        ResultTitle.Text = _hits >= 5 ? "太棒了，听得很准！"
            : _hits >= 3 ? "做得不错，继续练！" : "慢慢来，多听几次就好";
        ResultDetail.Text = $"共 {Rounds} 题，答对 {_hits} 题";
        ResultTip.Text = "小提示：闭着眼睛听。左右两只耳朵听到的声音，哪边更响，声音就更靠近哪一边。";
        _sound.PlayWin();
        await SayShortAsync($"完成啦，答对{_hits}题，一共{Rounds}题");
    }

    private void OnReplayAll(object sender, EventArgs e)
    {
        ResultLayer.IsVisible = false;
        // Resetting _round to zero makes BeginRound start at round one instead of finishing again.
        _round = 0; _hits = 0;
        BeginRound();
    }

    private void OnReplaySound(object sender, EventArgs e)
    {
        if (_locked || _target < 0) return;
        // This repeats the current beep, but longer at 260 ms.
        _sound.PlayNotesAt(_target % 3 - 1, (RowPitch[_target / 3], 260));
    }

    private async void OnBack(object sender, EventArgs e)
    {
        // The beep timer is stopped before leaving so no tones play after the page is popped.
        StopBeep();
        _locked = true;
        await Navigation.PopAsync();
    }
}
