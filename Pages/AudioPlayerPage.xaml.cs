/*
 * Plays one item of a KidsAudioGroup. Songs, stories and ambient sounds go through the shared
 * audio player service, while speech items are read aloud line by line with Tts. PrepareAsync
 * switches the page to an item: it stops whatever was running, refills the views, and then either
 * loads the line list or hands a source to the player. PlayAsync starts the item, and SetPlaying
 * keeps _playing, the play button, PlaybackHub's mini player and the CD spin in step. A 400 ms
 * timer polls the player for the slider, and the player's Ended event moves on to the next item in
 * the group. Prev, next, drawer picks and auto-advance all call PrepareAsync and then PlayAsync.
 */
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using System.Collections.ObjectModel;
using Microsoft.Maui.Dispatching;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 通用音频播放页：儿歌 / 故事 / 自然音 / 念一念共用，样式贴近「激发儿童兴趣的学习中心」。
/// - 音乐 / 故事：封面 + 标题 + 播放控制 + 进度条；
/// - 自然音：CD 不停旋转；
/// - 念一念：大段朗读句子，逐句高亮并读出（TTS）。
/// </summary>
public partial class AudioPlayerPage : ContentPage
{
    /// <summary>
    /// The group being navigated; the current position is found with IndexOf(_item), and -1 (item
    /// not in the list) turns prev, next and auto-advance into no-ops.
    /// </summary>
    private readonly KidsAudioGroup _group;
    private readonly IAudioPlayerService _player;
    /// <summary>
    /// Bound once to LineContainer; PrepareAsync clears and refills this same collection, so the
    /// binding never has to be replaced.
    /// </summary>
    private readonly ObservableCollection<SpeechLine> _lines = new();

    private KidsAudioItem _item;
    /// <summary>
    /// Token source of the reading loop in progress; each StartSpeechAsync replaces it, and StopAll
    /// cancels it and sets it to null.
    /// </summary>
    private CancellationTokenSource _speechCts;
    /// <summary>
    /// Line being read, kept across a pause so PlayAsync resumes from that line; reset to 0
    /// whenever a speech item is prepared.
    /// </summary>
    private int _speechIndex;
    private bool _playing;
    /// <summary>
    /// Only the first appearance prepares and plays; coming back from a pushed page such as
    /// HelpPage leaves the item stopped (OnDisappearing stopped it) until play is tapped.
    /// </summary>
    private bool _prepared;
    /// <summary>
    /// True while the slider is dragged, so the progress poll does not pull the thumb back under
    /// the finger.
    /// </summary>
    private bool _seeking;
    /// <summary>
    /// Guards StartCdSpin against a second start and is also the animation's repeat condition.
    /// </summary>
    private bool _cdSpinning;
    /// <summary>
    /// Lets CloseDrawer run its slide-out only once per opening.
    /// </summary>
    private bool _drawerOpen;
    private IDispatcherTimer _progressTimer;

    public AudioPlayerPage(KidsAudioGroup group, KidsAudioItem item)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _group = group;
        _item = item;
        _player = ServiceProvider.Get<IAudioPlayerService>();

        BindableLayout.SetItemsSource(LineContainer, _lines);

        // 轮询播放进度
        _progressTimer = Dispatcher.CreateTimer();
        // RefreshProgress returns early for speech items, while paused and while seeking, so the
        // ticks only move the slider during real playback.
        _progressTimer.Interval = TimeSpan.FromMilliseconds(400);
        _progressTimer.Tick += (_, _) => RefreshProgress();
        _progressTimer.Start();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The player is shared by every AudioPlayerPage: only the page on screen follows its end,
        // so a page left behind does not move on to its own next item.
        _player.Ended += OnPlayerEnded;
        if (_prepared) return;
        _prepared = true;
        await PrepareAsync(_item);
        await PlayAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _player.Ended -= OnPlayerEnded;
        StopAll();
        StopCdSpin();
    }

    // ---------------- 准备一段音频内容 ----------------

    private async Task PrepareAsync(KidsAudioItem item)
    {
        _item = item;
        // Cancels any reading loop and stops the player before the new item's source is set.
        StopAll();

        var isSpeech = item.Kind == KidsAudioKind.Speech;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            TitleLabel.Text = $"{_group.Emoji} {item.Title}";
            SongPanel.IsVisible = !isSpeech;
            SpeechPanel.IsVisible = isSpeech;
            // Speech with Locale "en" shows 英文朗读 and any other speech shows 中文朗读; ambient items
            // show 循环播放 and everything else 音乐盒.
            ModeLabel.Text = isSpeech ? (item.Locale == "en" ? "英文朗读" : "中文朗读") :
                             item.Kind == KidsAudioKind.Ambient ? "循环播放" : "音乐盒";
            CoverLabel.Text = item.Emoji;
            CdCover.BackgroundColor = Color.FromArgb(item.Kind == KidsAudioKind.Ambient ? "#5E35B1" : "#004D40");

            NameLabel.Text = item.Title;
            DescLabel.Text = item.Desc;
            LoopLabel.IsVisible = item.Loop;
            HintLabel.Text = item.Hint;
            CenterLabel.Text = string.Empty;
            DurationLabel.Text = "00:00";
            PositionLabel.Text = "00:00";
            SeekSlider.Value = 0;
            // 念一念模式下留给"第 x / y 句"文字显示，进度条只读；音乐 / 故事 / 自然音保持可拖动
            SeekSlider.IsEnabled = !isSpeech;
        });

        // 任务栏口 播放条：刷新标题 + 暂停态；点击即回本页
        // The push goes through the window's navigation: this page's own is detached once it is
        // popped, which is when the mini player offers it again.
        PlaybackHub.Set(item.Emoji, item.Title, false, () =>
            Application.Current?.Windows[0].Page?.Navigation.PushAsync(new AudioPlayerPage(_group, item)));

        if (isSpeech)
        {
            _speechIndex = 0;
            // Awaited so the lines exist before the TTS check and the play that follows;
            // Highlight(-1) clears every IsCurrent flag because no index matches -1.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _lines.Clear();
                foreach (var line in item.Lines)
                    _lines.Add(new SpeechLine { Text = line });
                Highlight(-1);
            });
            await CheckTtsAsync();
        }
        else
        {
            // A failure while extracting assets or loading the source only changes the
            // description; the duration label below is still updated.
            try
            {
                await KidsAudioAssets.EnsureExtractedAsync();
                // A non-empty AudioUrl wins; otherwise the bundled file named by FileName is used,
                // which is why the assets are extracted first.
                var source = !string.IsNullOrEmpty(item.AudioUrl) ? item.AudioUrl : KidsAudioAssets.LocalPath(item.FileName);
                await _player.SetSourceAsync(source, item.Loop);
            }
            catch (Exception)
            {
                MainThread.BeginInvokeOnMainThread(() => DescLabel.Text = "这个音频没能打开，换一个试试～");
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                TtsWarnPanel.IsVisible = false;
                // If the player reports no duration yet, 00:00 is shown and RefreshProgress fills
                // in the real value once DurationSeconds turns positive.
                DurationLabel.Text = _player.DurationSeconds > 0 ? FormatTime(_player.DurationSeconds) : "00:00";
            });
        }
    }

    // ---------------- TTS 朗读（念一念） ----------------

    private async Task CheckTtsAsync()
    {
        var (available, detail) = await Tts.ProbeAsync();
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The warning panel is shown only when no voice is available, with the probe's detail
            // appended to the fixed message.
            TtsWarnPanel.IsVisible = !available;
            TtsWarnLabel.Text = "当前设备没有可用的语音包，朗读内容可能无法出声。\n" + detail;
        });
    }

    private async Task PlayAsync()
    {
        // Set before reading starts: StartSpeechAsync returns only when the reading has ended.
        SetPlaying(true);
        if (_item.Kind == KidsAudioKind.Speech)
            await StartSpeechAsync(_speechIndex);
        else
            _player.Play();
    }

    private void PauseAll()
    {
        if (_item.Kind == KidsAudioKind.Speech)
        {
            // 停止当前句朗读，但保留进度以便「继续朗读」
            _speechCts?.Cancel();
            // Keeps the resume index in range: with 5 lines it stays within 0..4, and with no
            // lines Math.Max(0, -1) makes it 0.
            _speechIndex = Math.Clamp(_speechIndex, 0, Math.Max(0, _item.Lines.Length - 1));
        }
        else
        {
            _player.Pause();
        }

        SetPlaying(false);
    }

    private void StopAll()
    {
        _speechCts?.Cancel();
        _speechCts = null;
        // Errors from stopping the player are swallowed so that preparing a new item can go on.
        try { _player.Stop(); } catch { /* ignore */ }
        SetPlaying(false);
    }

    private void SetPlaying(bool playing)
    {
        _playing = playing;
        PlaybackHub.UpdatePlaying(playing);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            PlayButton.Text = playing ? "⏸" : "▶️";
            PlayButton.BackgroundColor = playing ? Color.FromArgb("#00695C") : Color.FromArgb("#00897B");
        });

        // The CD spins whenever anything plays, speech included, and stops with any pause, stop or
        // end.
        if (playing) StartCdSpin(); else StopCdSpin();
    }

    // ---------------- 念一念 / 故事：逐句朗读 ----------------

    private async Task StartSpeechAsync(int startIndex)
    {
        // An empty line list leaves nothing to read.
        if (_item.Lines.Length == 0) return;
        // Cancels an earlier loop so two loops never read at once; each loop checks only its own
        // token, so a replaced loop sees its own cancellation.
        _speechCts?.Cancel();
        var cts = new CancellationTokenSource();
        _speechCts = cts;
        var token = cts.Token;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            Highlight(startIndex);
            CenterLabel.Text = $"第 {startIndex + 1} / {_item.Lines.Length} 句";
        });

        try
        {
            for (var i = startIndex; i < _item.Lines.Length; i++)
            {
                // The token is not passed to Tts.SpeakAsync, so a cancel takes effect here, before
                // the next line starts.
                if (token.IsCancellationRequested) return;

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Set on the main thread together with the highlight, so a pause resumes from
                    // the line on screen.
                    _speechIndex = i;
                    Highlight(i);
                    CenterLabel.Text = $"第 {i + 1} / {_item.Lines.Length} 句";
                    // Slider shows the fraction of lines reached: with 5 lines, i = 2 gives 2 / 4
                    // = 0.5; a single line puts it at 1.
                    SeekSlider.Value = _item.Lines.Length <= 1 ? 1 : (double)i / (_item.Lines.Length - 1);
                });

                await Tts.SpeakAsync(_item.Lines[i], _item.Locale);
            }
        }
        catch (OperationCanceledException) { return; /* 用户暂停或切换 */ }
        catch (Exception) { /* 需要语音包时安静兜底 */ }

        // A cancelled loop leaves the playing state to whatever cancelled it (pause, stop or a new
        // item).
        if (token.IsCancellationRequested) return;

        // 整段念完 —— 自动停在结尾（不循环，避免孩子误以为要重新开始）
        SetPlaying(false);
    }

    private void Highlight(int index)
    {
        if (_lines.Count == 0) return;
        for (var i = 0; i < _lines.Count; i++)
            _lines[i].IsCurrent = (i == index);
    }

    // ---------------- 进度与播完切换 ----------------

    private void RefreshProgress()
    {
        // Speech progress is driven by the reading loop, not by this poll.
        if (_item == null || _item.Kind == KidsAudioKind.Speech) return;
        if (!_playing || _seeking) return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var total = _player.DurationSeconds;
            // An unknown duration (0 or less) leaves the labels as they are.
            if (total <= 0) return;
            var pos = _player.PositionSeconds;
            // Example: position 30 s of 120 s puts the slider at 0.25 and shows 00:30 and 02:00.
            SeekSlider.Value = Math.Clamp(pos / total, 0d, 1d);
            PositionLabel.Text = FormatTime(pos);
            DurationLabel.Text = FormatTime(total);
        });
    }

    // Ended may arrive off the UI thread; the page's state and views are handled on the main thread.
    private void OnPlayerEnded(object? sender, EventArgs e) => MainThread.BeginInvokeOnMainThread(OnPlaybackEnded);

    private async void OnPlaybackEnded()
    {
        // 自然音循环播放，不会触发 Ended；歌曲 / 故事播完后自动播放下一曲
        if (_item.Kind == KidsAudioKind.Ambient) return;
        // On the last item, or when the item is not in the group, playback simply stops instead of
        // advancing.
        var idx = _group.Items.IndexOf(_item);
        if (idx >= 0 && idx < _group.Items.Count - 1)
        {
            // Already on the main thread: the next item is prepared and played as a tap on ⏭ would.
            await PrepareAsync(_group.Items[idx + 1]);
            await PlayAsync();
        }
        else
        {
            SetPlaying(false);
        }
    }

    // ---------------- 从底部向上滑入的播放列表 ----------------

    private void OnDrawerOpen(object sender, EventArgs e)
    {
        ServiceProvider.Get<ISoundService>().PlayClick();
        // Rebuilt on every opening so the marked row follows the current _item.
        BuildDrawerList();
        DrawerHost.IsVisible = true;
        // Starts the panel 420 units below its place and slides it up over 250 ms.
        DrawerPanel.TranslationY = 420;
        DrawerPanel.TranslateTo(0, 0, 250, Easing.CubicOut);
        _drawerOpen = true;
    }

    private void OnDrawerClose(object sender, EventArgs e) => CloseDrawer();

    private void CloseDrawer()
    {
        if (!_drawerOpen) return;
        _drawerOpen = false;
        // The host is hidden only after the 200 ms slide-out; the continuation may run off the UI
        // thread, hence the main-thread call.
        DrawerPanel.TranslateTo(0, 420, 200, Easing.CubicIn).ContinueWith(_ =>
            MainThread.InvokeOnMainThreadAsync(() => DrawerHost.IsVisible = false));
    }

    private void BuildDrawerList()
    {
        DrawerList.Children.Clear();
        DrawerTitle.Text = $"播放列表（{_group.Items.Count}）";

        var currentIndex = _group.Items.IndexOf(_item);
        for (var i = 0; i < _group.Items.Count; i++)
        {
            var item = _group.Items[i];
            var isCurrent = i == currentIndex;
            // Copied per iteration because the for variable is shared, so each row's command keeps
            // its own index.
            var pickIndex = i;

            var row = new Grid
            {
                Padding = new Thickness(10, 8),
                BackgroundColor = isCurrent ? Color.FromArgb("#E0F2F1") : Colors.Transparent,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = new Command(() => OnDrawerPick(pickIndex)) }
                }
            };

            var indexLabel = new Label
            {
                Text = isCurrent ? "🔊" : $"{i + 1}.",
                FontSize = 16,
                TextColor = isCurrent ? Color.FromArgb("#00897B") : Color.FromArgb("#888"),
                VerticalOptions = LayoutOptions.Center
            };
            row.Add(indexLabel, 0, 0);

            var nameLabel = new Label
            {
                Text = item.Title,
                FontSize = 16,
                FontAttributes = isCurrent ? FontAttributes.Bold : FontAttributes.None,
                TextColor = isCurrent ? Color.FromArgb("#00695C") : Color.FromArgb("#37474F"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            row.Add(nameLabel, 1, 0);

            DrawerList.Children.Add(row);
        }
    }

    private async void OnDrawerPick(int index)
    {
        CloseDrawer();
        // Waits 220 ms, just past the 200 ms close animation, before switching items.
        await Task.Delay(220);
        if (index < 0 || index >= _group.Items.Count) return;
        await PrepareAsync(_group.Items[index]);
        await PlayAsync();
    }

    // ---------------- CD 旋转 ----------------

    private void StartCdSpin()
    {
        if (_cdSpinning) return;
        _cdSpinning = true;
        // One turn from 0 to 360 degrees takes 15 s at 16 ms frames; the repeat callback reads
        // _cdSpinning, and StopCdSpin aborts the animation at once and resets the rotation to 0.
        new Animation(v => CdCover.Rotation = v, 0, 360)
            .Commit(this, "cdSpin", 16, 15000,
                Easing.Linear,
                finished: null,
                repeat: () => _cdSpinning);
    }

    private void StopCdSpin()
    {
        _cdSpinning = false;
        this.AbortAnimation("cdSpin");
        CdCover.Rotation = 0;
    }

    // ---------------- 事件 ----------------

    private async void OnBack(object sender, EventArgs e)
    {
        StopAll();
        await Navigation.PopAsync();
    }

    private async void OnPlayPause(object sender, EventArgs e)
    {
        // The press bounce (two 60 ms scales) finishes before play or pause is toggled.
        await PlayButton.ScaleTo(0.9, 60);
        await PlayButton.ScaleTo(1, 60);

        // For speech, PlayAsync only returns once the reading has finished or been cancelled.
        if (_playing) PauseAll();
        else await PlayAsync();
    }

    private async void OnPrev(object sender, EventArgs e)
    {
        var idx = _group.Items.IndexOf(_item);
        // Does nothing on the first item or when the item is not in the group.
        if (idx <= 0) return;
        await PrepareAsync(_group.Items[idx - 1]);
        await PlayAsync();
    }

    private async void OnNext(object sender, EventArgs e)
    {
        var idx = _group.Items.IndexOf(_item);
        if (idx < 0 || idx >= _group.Items.Count - 1) return;
        await PrepareAsync(_group.Items[idx + 1]);
        await PlayAsync();
    }

    private void OnSeekStarted(object sender, EventArgs e) => _seeking = true;

    private void OnSeekCompleted(object sender, EventArgs e)
    {
        _seeking = false;
        // Speech positions are not seekable; the slider is disabled for them anyway.
        if (_item?.Kind == KidsAudioKind.Speech) return;
        try
        {
            var total = _player.DurationSeconds;
            if (total <= 0) return;
            // Example: total 200 s with the slider at 0.3 seeks to 60 s and shows 01:00.
            var target = TimeSpan.FromSeconds(total * SeekSlider.Value);
            _player.SeekTo(target);
            PositionLabel.Text = FormatTime(target.TotalSeconds);
        }
        catch { /* 流媒体等不支持时忽略 */ }
    }

    private async void OnOpenHelp(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new HelpPage());
    }

    private static string FormatTime(double seconds)
    {
        // Negative input is shown as zero; 75 gives 01:15, and 3725 gives 01:02:05 because the
        // hours format is used from one hour up.
        if (seconds < 0) seconds = 0;
        var ts = TimeSpan.FromSeconds(seconds);
        return ts.TotalHours >= 1 ? ts.ToString(@"hh\:mm\:ss") : ts.ToString(@"mm\:ss");
    }
}
