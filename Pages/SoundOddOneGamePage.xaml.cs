using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 听声辨物：每轮放三个短音，其中一个音高与另两个不同，孩子要点出「不一样」的那一个。
/// 用三个音实现一题，省掉录音文件，也比看图更考听觉分辨力。
/// </summary>
public partial class SoundOddOneGamePage : ContentPage
{
    private const int Rounds = 6;

    // 基 / 异 两个音高的对儿，两个一组，便于从里面随机抽一组再决定谁是「异」
    private static readonly (double Base, double Odd)[] Pairs =
    {
        (440, 880),      // 高八度的「不一样」
        (523.25, 783.99),
        (659.25, 880),
        (440, 493.88)
    };

    private readonly ISoundService _sound = ServiceProvider.Get<ISoundService>();
    private readonly Random _rnd = new();
    private int _round;
    private int _hits;
    private int _oddIndex = -1;
    private double _baseFreq = 440;
    private double _oddFreq = 880;
    private bool _locked = true;
    private bool _started;
    private bool _missed;

    public SoundOddOneGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing fires again when the page is shown again, and that must not restart the
        // game.
        if (_started)
        {
            return;
        }

        _started = true;
        BeginRound();
    }

    private async void BeginRound()
    {
        if (_round >= Rounds)
        {
            await FinishAsync();
            return;
        }

        _round++;
        ProgressLabel.Text = $"第 {_round} / {Rounds} 题";
        FeedbackLabel.Text = "🔊 正在播放…";
        // Rounds 1–3 draw from the first two pairs (octave 440/880, or 523.25/783.99) and rounds
        // 4–6 from the last two, whose intervals are closer together, so later rounds are harder.
        // Rounds / 2 = 3 sets the split.
        var pair = _round <= Rounds / 2 ? Pairs[_rnd.Next(2)] : Pairs[2 + _rnd.Next(2)];
        _baseFreq = pair.Base;
        _oddFreq = pair.Odd;
        _oddIndex = _rnd.Next(3);
        _missed = false;
        _locked = true;

        // 先说一句提示再放声音：孩子如果没戴耳机或没把系统音量调起来，
        // 至少能听到「第几题」的提示，便于判断是不是自己没听清。
        await SayShortAsync($"第{_round}题，听三个声音");
        // The page may have been popped while speech was running. Stop here so no more sound plays
        // and no more labels change.
        if (!IsLoaded)
        {
            return;
        }

        await PlayThreeAsync();
        if (!IsLoaded)
        {
            return;
        }

        _locked = false;
        FeedbackLabel.Text = "哪一个不一样？点一下它";
    }

    private async Task PlayThreeAsync()
    {
        var notes = new List<(double frequencyHz, int durationMs)>();
        for (var i = 0; i < 3; i++)
        {
            if (i > 0)
            {
                notes.Add((0, 250));
            }

            notes.Add((i == _oddIndex ? _oddFreq : _baseFreq, 400));
        }

        _sound.PlayNotes(notes.ToArray());
        // Three 400 ms tones plus two 250 ms gaps take 1700 ms. Waiting 2000 ms keeps input locked
        // until after the last tone.
        await Task.Delay(2000);
    }

    private async void OnPick(object sender, EventArgs e)
    {
        if (_locked)
        {
            return;
        }

        if (sender is not Button btn || !int.TryParse(btn.CommandParameter?.ToString(), out var pick))
        {
            return;
        }

        if (pick == _oddIndex)
        {
            // Lock before the awaits below so a second tap during feedback cannot count another
            // hit or start an extra round.
            _locked = true;
            if (!_missed)
            {
                _hits++;
            }
            A11y.Success();
            _sound.PlayNotes((783.99, 110), (1046.50, 200));
            A11y.FlashAsync(btn, Color.FromArgb("#A5D6A7"), 300);
            FeedbackLabel.Text = $"✅ 对了，第 {pick + 1} 个不一样";
            await SayShortAsync($"对了，第{pick + 1}个不一样");
            if (!IsLoaded)
            {
                return;
            }

            await Task.Delay(500);
            BeginRound();
        }
        else
        {
            // A wrong pick leaves the round unlocked, so the child can listen again and retry the
            // same three tones, but the round no longer counts as a hit.
            _missed = true;
            A11y.Fail();
            _sound.PlayNotes((196, 280));
            A11y.FlashAsync(btn, Color.FromArgb("#FFCDD2"), 280);
            FeedbackLabel.Text = "再听一次，注意那个高一点（或低一点）的声音";
            await SayShortAsync("再听一次");
        }
    }

    private async void OnReplay(object sender, EventArgs e)
    {
        if (_locked)
        {
            return;
        }

        _locked = true;
        await PlayThreeAsync();
        if (!IsLoaded)
        {
            return;
        }

        _locked = false;
    }

    private static async Task SayShortAsync(string text)
    {
        try
        {
            // The prompt is capped at 2.6 s so a slow or stalled speech call cannot hold up the
            // round.
            await Task.WhenAny(A11y.SayAsync(text), Task.Delay(2600));
        }
        catch
        {
            // 没装语音引擎时直接略过，不阻断练习
        }
    }

    private async Task FinishAsync()
    {
        _locked = true;
        ResultLayer.IsVisible = true;

        // Score bands are 5–6, 3–4 and 0–2 hits out of 6.
        ResultTitle.Text = _hits >= 5 ? "耳朵很灵！" : _hits >= 3 ? "不错，继续练" : "慢慢来，多听几遍";
        ResultDetail.Text = $"共 {Rounds} 题，答对 {_hits} 题";
        ResultTip.Text = "小提示：先在心里数「一、二、三」，把三个声音都听完再选，不要听到一半就下结论。";

        _sound.PlayWin();
        await SayShortAsync($"完成啦，答对{_hits}题");
    }

    private void OnReplayAll(object sender, EventArgs e)
    {
        ResultLayer.IsVisible = false;
        // BeginRound increments _round first, so resetting it to 0 starts again at question 1.
        _round = 0;
        _hits = 0;
        BeginRound();
    }

    private async void OnBack(object sender, EventArgs e)
    {
        // Lock first so taps during the pop animation are ignored.
        _locked = true;
        await Navigation.PopAsync();
    }
}
