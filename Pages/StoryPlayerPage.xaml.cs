using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 故事朗读播放页：用系统 TTS 逐段朗读，支持慢速/正常/稍快，
/// 支持播放 / 暂停 / 停止，并实时高亮正在朗读的段落。
/// </summary>
public partial class StoryPlayerPage : ContentPage
{
    private static readonly Color ActiveBg = Color.FromArgb("#2E3B7E");
    private static readonly Color IdleText = Color.FromArgb("#C9D0EE");
    private static readonly Color ReadText = Color.FromArgb("#7B84B0");

    private readonly BedtimeStory _story;
    private readonly List<Label> _paraViews = new();
    private CancellationTokenSource? _cts;
    private int _index;        // 当前朗读到的（或正在读的）段落 index
    private int _gapMs = 520;  // 段落间停顿（ms）
    private int _speed = 1;    // 0=慢 1=正常 2=稍快
    private bool _playing;
    private bool _paused;
    private bool _completed;
    private IDispatcherTimer? _sleepTimer;
    private DateTime? _sleepAt;
    private VoiceStyle _voice = VoiceStyles.Default;

    public StoryPlayerPage(BedtimeStory story)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _story = story;
        TitleLabel.Text = $"{story.Emoji} {story.Title}";
        TagLabel.Text = $"{story.Category} · {story.Paragraphs.Length} 段 · {story.MinutesText}";
        // The voice style is restored before ApplyGap so the initial pause already uses its
        // GapScale.
        _voice = VoiceStyles.Current;
        ApplyGap();
        BuildParagraphs();
        BuildSpeedBar();
        BuildVoiceBar();
        BuildTimerBar();
        UpdateFavButton();
        UpdateProgress();
    }

    private void BuildParagraphs()
    {
        ParaHost.Children.Clear();
        _paraViews.Clear();
        foreach (var text in _story.Paragraphs)
        {
            var lbl = new Label
            {
                Text = text,
                FontSize = 16.5,
                LineHeight = 1.85,
                TextColor = IdleText,
                Padding = new Thickness(10, 8),
                BackgroundColor = Colors.Transparent,
            };
            _paraViews.Add(lbl);
            ParaHost.Children.Add(lbl);
        }
        ParaHost.Children.Add(new BoxView { HeightRequest = 1, Color = Color.FromArgb("#2A3568"), Margin = new Thickness(0, 12) });
        ParaHost.Children.Add(new Label
        {
            Text = "🌱 " + _story.Moral,
            FontSize = 13.5,
            TextColor = Color.FromArgb("#FFD98A"),
            Padding = new Thickness(10, 4),
        });
    }

    private void BuildSpeedBar()
    {
        SpeedBar.Children.Clear();
        var speeds = new (string, int)[] { ("🐢 慢速", 0), ("🌿 正常", 1), ("🐇 稍快", 2) };
        foreach (var (text, idx) in speeds)
        {
            var b = new Button { Text = text, FontSize = 12.5, HeightRequest = 34, Padding = new Thickness(12, 0), CornerRadius = 17, CommandParameter = idx };
            b.Clicked += (_, _) => { _speed = idx; ApplyGap(); StyleSpeedBar(); };
            SpeedBar.Children.Add(b);
        }
        StyleSpeedBar();
    }

    /// <summary>
    /// Index 2 and any unexpected value fall to the fastest gap, so _speed outside 0–2 still yields
    /// a usable pause.
    /// </summary>
    private int BaseGap() => _speed switch
    {
        0 => 1100,
        1 => 520,
        _ => 150,
    };

    private void ApplyGap()
    {
        // Pause length is the speed's base gap scaled by the voice style, then clamped to 80–1800
        // ms. Example: slow (1100) with a GapScale of 1.5 gives 1650; with 2.0 it gives 2200,
        // clamped to 1800.
        _gapMs = (int)Math.Round(BaseGap() * _voice.GapScale);
        _gapMs = Math.Clamp(_gapMs, 80, 1800);
    }

    private void BuildVoiceBar()
    {
        VoiceBar.Children.Clear();
        foreach (var style in VoiceStyles.All)
        {
            var b = new Button
            {
                Text = $"{style.Emoji} {style.Name}",
                FontSize = 12.5,
                HeightRequest = 34,
                Padding = new Thickness(12, 0),
                CornerRadius = 17,
                CommandParameter = style.Key,
            };
            b.Clicked += (_, _) =>
            {
                _voice = style;
                // Persists the choice so the next page opens with the same voice.
                VoiceStyles.Set(style);
                ApplyGap();
                StyleVoiceBar();
                VoiceHint.Text = style.Desc;
            };
            VoiceBar.Children.Add(b);
        }
        StyleVoiceBar();
        VoiceHint.Text = _voice.Desc;
    }

    private void StyleVoiceBar()
    {
        foreach (var child in VoiceBar.Children)
        {
            if (child is not Button b) continue;
            // Keys are compared ignoring case.
            bool active = string.Equals(b.CommandParameter as string, _voice.Key, StringComparison.OrdinalIgnoreCase);
            b.BackgroundColor = active ? Color.FromArgb("#FFE9A8") : Color.FromArgb("#1C244E");
            b.TextColor = active ? Color.FromArgb("#3A2C00") : Color.FromArgb("#AAB2D8");
            b.FontAttributes = active ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    private void StyleSpeedBar()
    {
        foreach (var child in SpeedBar.Children)
        {
            if (child is not Button b) continue;
            // CommandParameter is boxed int; a missing parameter counts as normal speed.
            bool active = (int)(b.CommandParameter ?? 1) == _speed;
            b.BackgroundColor = active ? Color.FromArgb("#8AB4FF") : Color.FromArgb("#1C244E");
            b.TextColor = active ? Color.FromArgb("#0A0E2A") : Color.FromArgb("#AAB2D8");
            b.FontAttributes = active ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    private void BuildTimerBar()
    {
        TimerBar.Children.Clear();
        var options = new (int, string)[] { (5, "5 分钟"), (10, "10 分钟"), (15, "15 分钟"), (0, "关闭") };
        foreach (var (minutes, text) in options)
        {
            var b = new Button { Text = text, FontSize = 12.5, HeightRequest = 34, Padding = new Thickness(12, 0), CornerRadius = 17, CommandParameter = minutes };
            b.Clicked += (_, _) => SetSleepTimer(minutes);
            TimerBar.Children.Add(b);
        }
        StyleTimerBar(0);
    }

    private void StyleTimerBar(int activeMinutes)
    {
        foreach (var child in TimerBar.Children)
        {
            if (child is not Button b) continue;
            // Minutes 0 is the "off" button, which is never shown as selected.
            bool active = (int)(b.CommandParameter ?? 0) == activeMinutes && activeMinutes > 0;
            b.BackgroundColor = active ? Color.FromArgb("#FFD98A") : Color.FromArgb("#1C244E");
            b.TextColor = active ? Color.FromArgb("#3A2C00") : Color.FromArgb("#AAB2D8");
            b.FontAttributes = active ? FontAttributes.Bold : FontAttributes.None;
        }
    }

    private async void OnPlay(object sender, EventArgs e)
    {
        // 已暂停 → 继续；读完后从头开始
        if (_playing && _paused)
        {
            await PlayFromAsync(_index);
            return;
        }
        if (_completed)
        {
            _index = 0;
        }
        await PlayFromAsync(_index);
    }

    /// <summary>
    /// Cancels and replaces any earlier run before starting, so only one loop ever drives speech;
    /// the previous loop sees its own token cancelled and exits without touching state.
    /// </summary>
    private async Task PlayFromAsync(int start)
    {
        CancelSpeak();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _playing = true;
        _paused = false;
        _completed = false;
        SetButtons();
        GoodNightLayer.IsVisible = false;

        for (int i = Math.Max(0, start); i < _story.Paragraphs.Length; i++)
        {
            if (token.IsCancellationRequested) break;
            _index = i;
            Highlight(i);
            UpdateProgress();
            try
            {
                await Tts.SpeakAsync(_story.Paragraphs[i], "zh", token, _voice.Pitch);
            }
            catch (OperationCanceledException)
            {
                break; // 暂停或停止：保留当前位置
            }
            catch
            {
                // 忽略单段异常，继续朗读下一段
            }
            // Checked again after speaking because a pause during the last word may not surface as
            // an exception from SpeakAsync.
            if (token.IsCancellationRequested) break;
            try { await Task.Delay(_gapMs, token); }
            catch (OperationCanceledException) { break; }
        }

        // A cancelled run must not fall through to the completion path, or a pause would award
        // stars and show the good-night layer.
        if (token.IsCancellationRequested)
        {
            // 暂停/停止由处理方负责界面状态，这里直接返回
            return;
        }

        // 正常读完
        _playing = false;
        _paused = false;
        _completed = true;
        // Parks the index past the last paragraph so the progress bar reads full; OnPlay resets it
        // to 0 through _completed on the next play.
        _index = _story.Paragraphs.Length;
        SetButtons();
        await CompleteAsync();
    }

    private void OnPause(object sender, EventArgs e)
    {
        if (!_playing) return;
        _paused = true;
        _playing = false;
        CancelSpeak();
        SetButtons();
        // Min keeps the shown position within range when _index has moved past the last paragraph.
        ProgressLabel.Text = $"已暂停 · 第 {Math.Min(_index + 1, _story.Paragraphs.Length)} / {_story.Paragraphs.Length} 段";
    }

    private void OnStop(object sender, EventArgs e)
    {
        CancelSpeak();
        _playing = false;
        _paused = false;
        _index = 0;
        ResetHighlight();
        UpdateProgress();
        SetButtons();
        ProgressLabel.Text = "准备朗读";
    }

    /// <summary>
    /// Cancel may throw if the source was already disposed elsewhere; disposal and nulling still
    /// happen so the next run starts fresh.
    /// </summary>
    private void CancelSpeak()
    {
        try { _cts?.Cancel(); } catch { }
        _cts?.Dispose();
        _cts = null;
    }

    private void SetButtons()
    {
        PlayBtn.Text = _paused ? "▶ 继续" : "▶ 播放";
        PlayBtn.IsEnabled = !_playing;
        PauseBtn.IsEnabled = _playing;
    }

    private void Highlight(int index)
    {
        for (int k = 0; k < _paraViews.Count; k++)
        {
            var lbl = _paraViews[k];
            if (k == index)
            {
                lbl.BackgroundColor = ActiveBg;
                lbl.TextColor = Colors.White;
            }
            else if (k < index)
            {
                lbl.BackgroundColor = Colors.Transparent;
                lbl.TextColor = ReadText;
            }
            else
            {
                lbl.BackgroundColor = Colors.Transparent;
                lbl.TextColor = IdleText;
            }
        }
        if (index >= 0 && index < _paraViews.Count)
        {
            _ = TextScroll.ScrollToAsync(_paraViews[index], ScrollToPosition.Center, true);
        }
    }

    private void ResetHighlight()
    {
        foreach (var lbl in _paraViews)
        {
            lbl.BackgroundColor = Colors.Transparent;
            lbl.TextColor = IdleText;
        }
    }

    private void UpdateProgress()
    {
        int total = _story.Paragraphs.Length;
        // After completion _index equals the paragraph count, so done/total is 1; the clamp keeps
        // the ratio within 0–1.
        int done = Math.Clamp(_index, 0, total);
        if (_playing)
            ProgressLabel.Text = $"正在读 · 第 {Math.Min(_index + 1, total)} / {total} 段";
        else if (!_completed && !_paused)
            ProgressLabel.Text = "准备朗读";
        double ratio = total == 0 ? 0 : (double)done / total;
        // Before layout Width is not yet known, so 360 is assumed; 56 subtracts the frame's
        // margins and padding (12+12 outside, 14+14 inside, plus border).
        double width = (Width > 100 ? Width : 360) - 56;
        ProgressFill.WidthRequest = Math.Max(0, width * ratio);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (width > 100) UpdateProgress();
    }

    private async Task CompleteAsync()
    {
        // Fills the bar completely even if UpdateProgress was not run after the last paragraph.
        ProgressFill.WidthRequest = Math.Max(0, (Width > 100 ? Width : 360) - 56);
        ProgressLabel.Text = $"读完了 · 共 {_story.Paragraphs.Length} 段";
        // The key includes the story id and today's date, so each story awards stars at most once
        // per calendar day; if reading Preferences fails, hasToday stays false and the award can
        // repeat.
        string key = $"story_done_{_story.Id}_{DateTime.Today:yyyyMMdd}";
        bool hasToday = false;
        try { hasToday = Preferences.Default.Get(key, false); } catch { }
        int award = 0;
        if (!hasToday)
        {
            award = 2;
            try { Preferences.Default.Set(key, true); } catch { }
            StarCenter.Award("story", _story.Id, _story.Title, _story.Emoji, award, "听完一个故事", false);
        }
        GoodNightSub.Text = award > 0
            ? $"故事讲完了，该睡觉啦～\n\n⭐ 听完一个故事，+{award} 颗星星"
            : "故事讲完了，该睡觉啦～";
        await Task.Delay(300);
        GoodNightLayer.IsVisible = true;
        GoodNightLayer.Opacity = 0;
        await GoodNightLayer.FadeTo(1, 700);

        // 听完后停止定时倒计时
        StopSleepTimer();
    }

    private void OnCloseGoodNight(object sender, EventArgs e)
    {
        GoodNightLayer.IsVisible = false;
        Navigation.PopAsync();
    }

    private void SetSleepTimer(int minutes)
    {
        StopSleepTimer();
        if (minutes <= 0)
        {
            StyleTimerBar(0);
            TimerLabel.Text = string.Empty;
            return;
        }
        _sleepAt = DateTime.Now.AddMinutes(minutes);
        StyleTimerBar(minutes);
        _sleepTimer = Dispatcher.CreateTimer();
        _sleepTimer.Interval = TimeSpan.FromSeconds(1);
        _sleepTimer.Tick += OnSleepTick;
        _sleepTimer.Start();
        // Runs one tick immediately so the countdown label appears without waiting a second.
        OnSleepTick(null, EventArgs.Empty);
    }

    private void OnSleepTick(object? sender, EventArgs e)
    {
        if (_sleepAt is null) return;
        var rest = _sleepAt.Value - DateTime.Now;
        // When time is up, playback stops but _index is kept, so Play continues from the current
        // paragraph.
        if (rest <= TimeSpan.Zero)
        {
            StopSleepTimer();
            CancelSpeak();
            _playing = false;
            _paused = false;
            SetButtons();
            GoodNightSub.Text = "时间到啦，该睡觉了～\n\n晚安，好梦。";
            GoodNightLayer.IsVisible = true;
            return;
        }
        // Minutes component only; correct because options never exceed 15 minutes, below one hour.
        TimerLabel.Text = $"🌙 剩 {rest.Minutes}:{rest.Seconds:00}";
    }

    private void StopSleepTimer()
    {
        if (_sleepTimer is not null)
        {
            _sleepTimer.Stop();
            // Unhooks the handler so a stopped timer cannot keep the page reachable or fire again.
            _sleepTimer.Tick -= OnSleepTick;
            _sleepTimer = null;
        }
        _sleepAt = null;
        // Guards against being called before the XAML fields are set.
        if (TimerLabel is not null) TimerLabel.Text = string.Empty;
        StyleTimerBar(0);
    }

    private void UpdateFavButton()
    {
        bool fav = StoryHousePage.IsFavorite(_story.Id);
        FavBtn.Text = fav ? "⭐" : "☆";
        FavBtn.BackgroundColor = fav ? Color.FromArgb("#FFD98A") : Color.FromArgb("#1C244E");
        FavBtn.TextColor = fav ? Color.FromArgb("#3A2C00") : Color.FromArgb("#FFE9A8");
    }

    private void OnToggleFav(object sender, EventArgs e)
    {
        StoryHousePage.ToggleFavorite(_story.Id);
        UpdateFavButton();
    }

    private async void OnShareCard(object sender, EventArgs e)
    {
        string meta = $"{_story.Category} · {_story.Paragraphs.Length} 段 · {_story.MinutesText}";
        await Navigation.PushAsync(new StoryCardPage(_story.Emoji, _story.Title, meta,
            _story.Paragraphs, _story.Moral, "—— 来自 儿童安全桌面 · 星夜故事屋"));
    }

    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        CancelSpeak();
        StopSleepTimer();
        _playing = false;
        _paused = false;
        SetButtons();
    }
}
