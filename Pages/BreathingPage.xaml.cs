using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 呼吸放松小练习：吸 4 下-屏 7 下-呼 8 下，做完 4 轮记一颗小爱心。
/// 吸气圆圈放大、呼气缩小、屏息静止，圆圈正好是孩子眼睛要看的提示。
/// </summary>
public partial class BreathingPage : ContentPage
{
    private CancellationTokenSource? _cts;
    private bool _running;
    private const int Rounds = 4;

    public BreathingPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    private async void OnStart(object? sender, EventArgs e)
    {
        // Blocks a second click from starting another loop while one is already running.
        if (_running) return;
        _running = true;
        StartBtn.IsEnabled = false;

        // Each run gets its own token source, because Stop disposes the old one and sets it to
        // null.
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        try
        {
            for (int round = 1; round <= Rounds; round++)
            {
                RoundLabel.Text = $"第 {round} / {Rounds} 轮";
                await PhaseAsync("吸气", 4, 1.0, 1.32, token);
                // The hold phase goes from 1.32 to 1.34, so the circle stays almost still.
                await PhaseAsync("屏住", 7, 1.32, 1.34, token);
                await PhaseAsync("呼气", 8, 1.34, 1.0, token);
            }
            PhaseLabel.Text = "做完了";
            CountLabel.Text = "🌿";
            RoundLabel.Text = $"{Rounds} / {Rounds} 轮";
            HintLabel.Text = "感觉一下：现在的心跳，是不是比刚才慢一点了？";
            await LearnCheckIn.ShowEncourageAsync(this, "呼吸放松", "🌬️", "breathing", 1, $"完成了 {Rounds} 轮呼吸放松");
        }
        catch (OperationCanceledException) { /* 中途停了 */ }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[Breathing] {ex}"); }
        finally
        {
            // This runs after finishing, stopping or an error, so Start can always be pressed
            // again.
            _running = false;
            StartBtn.IsEnabled = true;
        }
    }

    private async Task PhaseAsync(string name, int seconds, double fromScale, double toScale, CancellationToken token)
    {
        PhaseLabel.Text = name;
        HintLabel.Text = name switch
        {
            "吸气" => "用鼻子慢慢吸，把气吸到肚子里",
            "屏住" => "轻轻停住，不要用力",
            _ => "用嘴慢慢呼，像吹凉一碗热汤"
        };

        // Each phase first snaps the circle to its starting size, then animates without waiting,
        // so the animation and the count share the same seconds.
        Circle.Scale = fromScale;
        // 动画时长等于这一阶段的秒数，和下面的数数同时进行
        _ = Circle.ScaleTo(toScale, (uint)(seconds * 1000), Easing.SinInOut);

        // 数数字：到 0 时清空，不把 0 留在圆圈里干扰
        for (int i = seconds; i >= 1; i--)
        {
            // Checked before every tick, so a stop takes effect within one second.
            token.ThrowIfCancellationRequested();
            CountLabel.Text = i.ToString();
            await Task.Delay(1000, token);
        }
        CountLabel.Text = string.Empty;
    }

    private void OnStop(object? sender, EventArgs e)
    {
        Stop();
        PhaseLabel.Text = "停下了";
        CountLabel.Text = string.Empty;
        RoundLabel.Text = string.Empty;
        HintLabel.Text = "没关系，想练的时候再来。";
        Circle.ScaleTo(1.0, 300);
    }

    private void Stop()
    {
        // Cancel comes before Dispose so the pending Delay ends with a cancellation.
        try { _cts?.Cancel(); } catch { }
        _cts?.Dispose();
        _cts = null;
        _running = false;
        StartBtn.IsEnabled = true;
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        Stop();
        await Navigation.PopAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Leaving the page stops the loop so it no longer updates these labels.
        Stop();
    }
}
