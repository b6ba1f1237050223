namespace KidsSafeDesktop.Pages;

using System.Collections.Generic;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Helpers;

public partial class RhythmLightGamePage : ContentPage
{
    private const int MaxLevels = 5;

    private readonly Random _rnd = new();
    private readonly Border[] _blocks = new Border[4];
    private readonly Label[] _labels = new Label[4];
    private static readonly Color[] Palette = new[]
    {
        Color.FromArgb("#EF5350"), Color.FromArgb("#FFB300"),
        Color.FromArgb("#66BB6A"), Color.FromArgb("#42A5F5"),
    };

    private List<int> _seq = new();
    private int _input;
    private int _level;
    /// <summary>
    /// Level 0 shows 2 lights and the last level (4) shows 6, which is why the result text reports
    /// MaxLevels + 1.
    /// </summary>
    private int CurrentLength => _level + 2; // level 0 => length 2

    private bool _playing = true;
    private bool _started;

    public RhythmLightGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        BuildBoard();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Returning from a pushed page raises OnAppearing again; without this guard the level
        // would restart mid-game.
        if (_started) return;
        _started = true;
        BeginLevel();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _playing = true;
    }

    private void BuildBoard()
    {
        for (int i = 0; i < 4; i++)
        {
            // The loop variable is copied so each tap handler keeps its own tile index.
            int idx = i;
            var lbl = new Label
            {
                Text = (i + 1).ToString(), FontSize = 40,
                FontAttributes = FontAttributes.Bold, TextColor = Palette[i],
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
            };
            var border = new Border
            {
                BackgroundColor = Colors.White, StrokeShape = new RoundRectangle { CornerRadius = 26 },
                Stroke = new SolidColorBrush(Palette[i]), StrokeThickness = 5,
                Margin = new Thickness(7), MinimumHeightRequest = 110,
                Content = lbl
            };
            SemanticProperties.SetDescription(border, $"第 {i + 1} 块");
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (_, _) => await OnBlockAsync(idx);
            border.GestureRecognizers.Add(tap);
            // Tiles 0–3 fill the 2×2 board row by row: 0,1 on top and 2,3 below.
            Grid.SetRow(border, i / 2);
            Grid.SetColumn(border, i % 2);
            Board.Children.Add(border);
            _blocks[i] = border;
            _labels[i] = lbl;
        }
    }

    private async void BeginLevel()
    {
        // BeginLevel is the single entry point for every level, so finishing is decided here
        // rather than by the tap handler.
        if (_level >= MaxLevels) { await FinishAsync(); return; }
        ProgressLabel.Text = $"第 {_level + 1} / {MaxLevels} 关";
        FeedbackLabel.Text = "👀 看好了，记住亮的顺序";
        _seq = new List<int>();
        // Repeats are allowed, so a sequence can light the same tile several times in a row, e.g.
        // 2,2,0.
        for (int i = 0; i < CurrentLength; i++) _seq.Add(_rnd.Next(4));
        _input = 0;
        await PlaySequenceAsync();
    }

    private async Task PlaySequenceAsync()
    {
        _playing = true;
        await Task.Delay(400);
        // IsLoaded is checked after every delay because the page can be popped while the sequence
        // plays, and the block views should not be touched then.
        if (!IsLoaded) return;
        foreach (var i in _seq)
        {
            if (!IsLoaded) return;
            _blocks[i].BackgroundColor = Palette[i];
            _labels[i].TextColor = Colors.White;
            await Task.Delay(420);
            if (!IsLoaded) return;
            _blocks[i].BackgroundColor = Colors.White;
            _labels[i].TextColor = Palette[i];
            await Task.Delay(180);
        }
        if (!IsLoaded) return;
        await Task.Delay(220);
        if (!IsLoaded) return;
        // 等用户复现：先清空输入，再开放点击（避免误触）
        _input = 0;
        // Taps stay ignored while this is true, which covers playback, the pause after a round and
        // the result panel. Every path that starts an animation sets it first.
        _playing = false;
        FeedbackLabel.Text = "该你了：按刚才的顺序点";
    }

    private async Task OnBlockAsync(int idx)
    {
        // This guard also prevents _seq[_input] from being read before the first sequence exists.
        if (_playing) return;

        if (idx == _seq[_input])
        {
            _input++;
            A11y.Tap();
            _ = FlashAsync(idx, Color.FromArgb("#A5D6A7"), 200);
            FeedbackLabel.Text = $"✅ {_input} / {_seq.Count}";
            if (_input >= _seq.Count)
            {
                _playing = true;
                A11y.Success();
                FeedbackLabel.Text = "🎉 全对！";
                await Task.Delay(650);
                if (!IsLoaded) return;
                // The level is advanced only after the pause, and only if the page is still
                // loaded, so leaving during the celebration does not skip a level.
                _level++;
                BeginLevel();
            }
        }
        else
        {
            _playing = true;
            A11y.Fail();
            _ = FlashAsync(idx, Color.FromArgb("#FF8A80"), 260);
            FeedbackLabel.Text = "❌ 顺序不对，再看一遍";
            await Task.Delay(700);
            if (!IsLoaded) return;
            _input = 0;
            await PlaySequenceAsync();
        }
    }

    private async Task FlashAsync(int idx, Color color, int ms)
    {
        try
        {
            var origin = _blocks[idx].BackgroundColor;
            _blocks[idx].BackgroundColor = color;
            await Task.Delay(ms);
            _blocks[idx].BackgroundColor = origin;
        }
        catch { /* 页面已离开 */ }
    }

    private async void OnReplay(object sender, EventArgs e)
    {
        // Replay is refused during playback and before the first sequence is built.
        if (_playing || _seq.Count == 0) return;
        _input = 0;
        await PlaySequenceAsync();
    }

    private async Task FinishAsync()
    {
        _playing = true;
        ResultLayer.IsVisible = true;
        ResultTitle.Text = "看得真准！";
        ResultDetail.Text = $"完成 {MaxLevels} 关，最长跟上了 {MaxLevels + 1} 个色块的顺序";
        ResultTip.Text = "小提示：把亮的顺序在心里念成「一、二、三、四」，节奏稳了，记起来会轻松很多。";
        await Task.Delay(200);
    }

    private void OnReplayAll(object sender, EventArgs e)
    {
        ResultLayer.IsVisible = false;
        _level = 0;
        BeginLevel();
    }

    private async void OnBack(object sender, EventArgs e)
    {
        _playing = true;
        await Navigation.PopAsync();
    }
}
