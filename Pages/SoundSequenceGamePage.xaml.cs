namespace KidsSafeDesktop.Pages;

/// <summary>
/// 听音复述：先播一串音符，孩子按顺序点回去（哆、咪、嗦三个按钮）。
/// 每答对一关就把串长 +1，共 5 关。纯听觉 + 短期记忆训练，不需要阅读。
/// </summary>
public partial class SoundSequenceGamePage : ContentPage
{
    private readonly KidsSafeDesktop.Services.ISoundService _sound = ServiceProvider.Get<KidsSafeDesktop.Services.ISoundService>();

    /// <summary>每个音的（频率 Hz、文字），对应界面上的三个按钮。</summary>
    private static readonly (double Freq, string Text)[] Notes =
    {
        (523.25, "哆"),
        (659.25, "咪"),
        (783.99, "嗦"),
    };

    private const int MaxLevels = 5;

    private readonly Random _rnd = new();
    private List<int> _seq = new();   // 本关目标顺序（音符下标）
    private int _input;               // 已点对的数量
    private int _level;               // 0 起算
    private bool _playing = true;
    private bool _finished;
    private bool _started;
    private bool _inputPaused;        // 离开页面时孩子正在作答

    /// <summary>本关串长：第1关=2 个音，第5关=6 个音。</summary>
    private int CurrentLength => _level + 2;

    public SoundSequenceGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing fires again when returning from another page; this keeps a running game from
        // restarting.
        if (_started)
        {
            if (_inputPaused) { _inputPaused = false; _playing = false; }
            return;
        }
        _started = true;
        BeginLevel();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Blocks taps while away; it is cleared again on return if the child was answering, or when
        // a sequence finishes playing.
        _inputPaused = !_playing;
        _playing = true; // 离开页面后禁止响应点击
    }

    // MARK: - 关卡

    private async void BeginLevel()
    {
        if (_level >= MaxLevels) { await FinishAsync(); return; }
        ProgressLabel.Text = $"第 {_level + 1} / {MaxLevels} 关";
        PromptLabel.Text = $"🎵 记住 {CurrentLength} 个音的顺序";
        _seq = new List<int>();
        for (var i = 0; i < CurrentLength; i++) _seq.Add(_rnd.Next(Notes.Length));
        _input = 0;
        await PlaySequenceAsync();
    }

    /// <summary>
    /// 播放当前目标串。先说一句「请听」让孩子进入注意状态，
    /// 再把音符一个一个放出来（音与音之间有短暂静音间隔）。
    /// </summary>
    private async Task PlaySequenceAsync()
    {
        _playing = true;
        FeedbackLabel.Text = "🔊 正在播放…";

        await SayShortAsync("请听");
        // After any await the page may have been popped; stopping here leaves _playing true so no
        // taps are accepted.
        if (!IsLoaded) return; // 导航已离开

        const double note = 300;
        const double gap = 150;
        var notes = new List<(double Frequency, int Milliseconds)>();
        var total = 0;
        foreach (var idx in _seq)
        {
            if (notes.Count > 0)
            {
                notes.Add((0, (int)gap));
                total += (int)gap;
            }
            notes.Add((Notes[idx].Freq, (int)note));
            total += (int)note;
        }

        // PlayNotes returns before the sound finishes, so the wait below is computed from the same
        // 300 ms notes and 150 ms gaps; three notes give 3×300 + 2×150 = 1200 ms, plus 350 ms of
        // tail.
        _sound.PlayNotes(notes.ToArray());
        await Task.Delay(total + 350);
        if (!IsLoaded) return;

        // Reset again because a wrong answer replays mid-level and the child must restart from the
        // first note.
        _input = 0;
        _playing = false;
        FeedbackLabel.Text = "轮到你了：按刚才的顺序点";
        _ = SayShortAsync("该你了");
    }

    private async void OnNoteClicked(object? sender, EventArgs e)
    {
        if (_playing || _finished) return;
        // Guards a tap that arrives after the last note was matched but before _playing is set;
        // without it _seq[_input] would read past the end.
        if (_seq.Count == 0 || _input >= _seq.Count) return; // 没有待点的音
        if (sender is not Button b || b.CommandParameter?.ToString() is not string s) return;
        if (!int.TryParse(s, out var idx) || idx < 0 || idx >= Notes.Length) return;

        if (idx == _seq[_input])
        {
            _input++;
            _sound.PlayNotes((Notes[idx].Freq, 200));
            KidsSafeDesktop.Helpers.A11y.Tap();
            KidsSafeDesktop.Helpers.A11y.FlashAsync(b, Colors.White, 130);
            FeedbackLabel.Text = $"✅ 对！{_input} / {_seq.Count}";
            if (_input >= _seq.Count)
            {
                // Locks input before the spoken praise, so taps during it cannot count toward the
                // next level's sequence.
                _playing = true;
                KidsSafeDesktop.Helpers.A11y.Success();
                FeedbackLabel.Text = "🎉 全对了！";
                // CurrentLength + 1 is the next level's length because _level is only incremented
                // after the speech.
                await SayShortAsync(_level + 1 >= MaxLevels ? "全部完成，太厉害了" : $"全部正确，下一关有{CurrentLength + 1}个音");
                if (!IsLoaded) return;
                _level++;
                BeginLevel();
            }
        }
        else
        {
            KidsSafeDesktop.Helpers.A11y.Fail();
            _playing = true;
            _sound.PlayNotes((196, 300)); // 错误：低沉的「咚」
            FeedbackLabel.Text = "顺序不对，我们再听一次";
            await SayShortAsync("再听一次");
            if (!IsLoaded) return;
            await Task.Delay(300);
            await PlaySequenceAsync();
        }
    }

    private async void OnReplaySequence(object? sender, EventArgs e)
    {
        if (_playing || _finished || _seq.Count == 0) return;
        await PlaySequenceAsync();
    }

    /// <summary>
    /// WhenAny caps the wait at 2.6 s so a hung speech engine cannot stall the game; speech errors
    /// are swallowed so the game flow continues.
    /// </summary>
    private static async Task SayShortAsync(string text)
    {
        try
        {
            await Task.WhenAny(
                KidsSafeDesktop.Helpers.A11y.SayAsync(text),
                Task.Delay(2600)); // 朗读最多等 2.6 秒，超时保底
        }
        catch
        {
        }
    }

    // MARK: - 结束

    private async Task FinishAsync()
    {
        _finished = true;
        _playing = true;
        ResultLayer.IsVisible = true;
        ResultTitle.Text = "记性真好！";
        // MaxLevels + 1 equals the last level's length, 4 + 2 = 6.
        ResultDetail.Text = $"完成了 {MaxLevels} 关，最长记住了 {MaxLevels + 1} 个音的先后顺序";
        ResultTip.Text = "小提示：记的时候可以在心里跟着数「一、二、三」，把声音变成有节奏的一串，比死记更容易。";
        _sound.PlayWin();
        await SayShortAsync("全部完成，你记住了六个音的顺序，非常棒");
    }

    private void OnReplayAll(object? sender, EventArgs e)
    {
        ResultLayer.IsVisible = false;
        _finished = false;
        _level = 0;
        BeginLevel();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        _playing = true;
        await Navigation.PopAsync();
    }
}
