using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// SplashDrawable 在 GraphicsView 上绘制启动动画：糖果渐变背景、流动光斑、光波、
/// 白色虚线光环旋转动画、盾牌弹出、可爱的卡通脸，以及文字与进度动画。
/// Time：累计秒数；Progress：0~1 的初始化进度。
/// </summary>
public class SplashDrawable : IDrawable
{
    private static readonly Color CandyPink   = Color.FromArgb("#FF9EC4");
    private static readonly Color CandyPurple = Color.FromArgb("#B388FF");
    private static readonly Color CandyBlue   = Color.FromArgb("#82D0FF");
    private static readonly Color ShieldInk   = Color.FromArgb("#7E57C2");

    public const string Slogan = "守护儿童网络安全";
    private const string AppName = "儿童安全桌面";
    private const string EnglishName = "Kids Safe Desktop";

    public double Time { get; set; }
    public double Progress { get; set; }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        float w = dirtyRect.Width;
        float h = dirtyRect.Height;
        float cx = w / 2f;
        // 盾牌中心大致落在视觉中偏上处
        float cy = h * 0.4f;
        // The radius follows the smaller side but stays between 44 and 92. For example, an 800×600
        // area gives 96, which is clamped to 92.
        float shieldR = Math.Clamp(MathF.Min(w, h) * 0.16f, 44f, 92f);

        DrawBackground(canvas, dirtyRect, w, h);
        DrawWaves(canvas, cx, cy, shieldR);
        DrawParticles(canvas, cx, cy, shieldR);
        DrawOrbitRing(canvas, cx, cy, shieldR);
        DrawShield(canvas, cx, cy, shieldR);

        // 文字区域
        float shieldBottom = cy + shieldR;
        float textY = shieldBottom + 52f;
        DrawAppName(canvas, w, textY);
        DrawSlogan(canvas, w, textY + 38f);
        DrawEnglishName(canvas, w, textY + 84f);
        DrawProgress(canvas, w, h);
    }

    // ---------- 背景 ----------

    private void DrawBackground(ICanvas canvas, RectF rect, float w, float h)
    {
        var bg = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1),
        };
        bg.GradientStops.Add(new GradientStop(CandyPink, 0f));
        bg.GradientStops.Add(new GradientStop(CandyPurple, 0.5f));
        bg.GradientStops.Add(new GradientStop(CandyBlue, 1f));
        canvas.SetFillPaint(bg, rect);
        canvas.FillRectangle(rect);

        // 流动的柔和光斑
        for (int i = 0; i < 5; i++)
        {
            float phase = (float)(Time * (0.16f + i * 0.05f)) + i * 1.7f;
            float x = w * (0.18f + 0.17f * i) + MathF.Sin(phase) * 26f;
            float y = h * (0.16f + (i % 3) * 0.26f) + MathF.Cos(phase * 0.8f) * 22f;
            float r = 44f + i * 13f;
            canvas.FillColor = Colors.White.WithAlpha(0.10f);
            canvas.FillCircle(x, y, r);
        }
    }

    // ---------- 光波（向外扩散） ----------

    private void DrawWaves(ICanvas canvas, float cx, float cy, float r)
    {
        const int count = 3;
        const float cycle = 1.9f;
        for (int i = 0; i < count; i++)
        {
            // Each wave is offset by a third of the 1.9 s cycle, so the three rings are evenly
            // spaced. At Time 0, wave 1 starts at raw 1/3 and wave 2 at raw 2/3. Raw restarts at 0
            // every cycle.
            float raw = (float)((Time + i * cycle / (double)count) % cycle) / cycle;
            // A quadratic ease-out lets the ring expand fast and then settle, while alpha fades
            // linearly with raw.
            float t = 1f - MathF.Pow(1f - raw, 2f);
            canvas.StrokeColor = Colors.White.WithAlpha((1f - raw) * 0.34f);
            canvas.StrokeSize = 3f;
            canvas.DrawCircle(cx, cy, r * (1.18f + t * 1.45f));
        }
    }

    // ---------- 浮动光点 ----------

    private void DrawParticles(ICanvas canvas, float cx, float cy, float r)
    {
        const int count = 14;
        for (int i = 0; i < count; i++)
        {
            float seed = i * 47f;
            float orbitR = r * (1.95f + (i % 4) * 0.42f);
            float speed = 16f + (i % 5) * 8f;
            // Seed and speed are in degrees and are converted to radians here. Particle i starts i
            // × 47 degrees along its orbit.
            float angle = (float)(Time * speed + seed) * MathF.PI / 180f;
            float x = cx + MathF.Cos(angle) * orbitR;
            // Scaling y by 0.6 flattens each orbit into an ellipse around the shield.
            float y = cy + MathF.Sin(angle) * orbitR * 0.6f;
            float size = 3f + (i % 3) * 1.7f;
            float alpha = 0.30f + 0.42f * MathF.Abs(MathF.Sin(angle));
            canvas.FillColor = Colors.White.WithAlpha(alpha);
            DrawSparkle(canvas, x, y, size);
        }
    }

    private static void DrawSparkle(ICanvas canvas, float x, float y, float r)
    {
        var path = new PathF();
        path.MoveTo(x, y - r);
        path.LineTo(x + r * 0.3f, y - r * 0.3f);
        path.LineTo(x + r, y);
        path.LineTo(x + r * 0.3f, y + r * 0.3f);
        path.LineTo(x, y + r);
        path.LineTo(x - r * 0.3f, y + r * 0.3f);
        path.LineTo(x - r, y);
        path.LineTo(x - r * 0.3f, y - r * 0.3f);
        path.Close();
        canvas.FillPath(path);
    }

    // ---------- 重叠动画：旋转光环 ----------

    private void DrawOrbitRing(ICanvas canvas, float cx, float cy, float r)
    {
        // Save and restore keep the rotation, dash pattern and line cap from leaking into the
        // shield drawn after this.
        canvas.SaveState();
        canvas.Translate(cx, cy);
        // Turns at 46 degrees per second. The modulo keeps the angle under 360 however long the
        // page stays open.
        canvas.Rotate((float)(Time * 46 % 360));
        canvas.StrokeColor = Colors.White.WithAlpha(0.88f);
        canvas.StrokeSize = 5f;
        canvas.StrokeLineCap = LineCap.Round;
        canvas.StrokeDashPattern = new float[] { 22f, 15f };
        float orbit = r * 1.62f;
        canvas.DrawEllipse(-orbit, -orbit, orbit * 2f, orbit * 2f);
        canvas.RestoreState();
    }

    // ---------- 盾牌 + 卡通脸 ----------

    private void DrawShield(ICanvas canvas, float cx, float cy, float r)
    {
        // Reaches 0 at Time 0.1 s and 1 at 0.68 s, so the shield stays hidden for the first tenth
        // of a second.
        float progress = Clamp01((Time - 0.1) / 0.58);
        float scale = progress <= 0f ? 0f : EaseOutBack(progress);
        // Returning here keeps the canvas from being scaled by zero while the shield is still
        // hidden.
        if (scale <= 0f)
        {
            return;
        }

        canvas.SaveState();
        // Translate, scale, translate back, so the shield grows about its own centre instead of
        // the canvas origin.
        canvas.Translate(cx, cy);
        canvas.Scale(scale, scale);
        canvas.Translate(-cx, -cy);

        PathF shield = BuildShield(cx, cy, r);
        var fill = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(0, 1),
        };
        fill.GradientStops.Add(new GradientStop(Colors.White.WithAlpha(0.98f), 0f));
        fill.GradientStops.Add(new GradientStop(Colors.White.WithAlpha(0.72f), 1f));
        // The gradient covers only the 2r square around the centre. The shield tip reaches 1.12r
        // below the centre, past this rect.
        canvas.SetFillPaint(fill, new RectF(cx - r, cy - r, r * 2f, r * 2f));
        canvas.FillPath(shield);
        canvas.StrokeColor = Colors.White;
        canvas.StrokeSize = 4f;
        canvas.DrawPath(shield);

        DrawGuardianFace(canvas, cx, cy, r);

        canvas.RestoreState();
    }

    private static PathF BuildShield(float cx, float cy, float r)
    {
        var path = new PathF();
        path.MoveTo(cx, cy - 1.0f * r);
        path.LineTo(cx + 0.78f * r, cy - 0.62f * r);
        path.LineTo(cx + 0.78f * r, cy + 0.12f * r);
        // The two quadratic curves meet at the bottom tip, cy + 1.12r, which gives the shield its
        // rounded point.
        path.QuadTo(cx + 0.78f * r, cy + 0.78f * r, cx, cy + 1.12f * r);
        path.QuadTo(cx - 0.78f * r, cy + 0.78f * r, cx - 0.78f * r, cy + 0.12f * r);
        path.LineTo(cx - 0.78f * r, cy - 0.62f * r);
        path.Close();
        return path;
    }

    private static void DrawGuardianFace(ICanvas canvas, float cx, float cy, float r)
    {
        canvas.FillColor = ShieldInk;
        float eyeOffset = r * 0.28f;
        float eyeY = cy - r * 0.14f;
        float eyeRadius = r * 0.085f;
        canvas.FillCircle(cx - eyeOffset, eyeY, eyeRadius);
        canvas.FillCircle(cx + eyeOffset, eyeY, eyeRadius);

        // 开心的上弯弧线（这里是脸上的嘴巴）。
        canvas.StrokeColor = ShieldInk;
        canvas.StrokeSize = r * 0.075f;
        canvas.StrokeLineCap = LineCap.Round;
        float w = r * 0.34f;
        float centerY = cy + r * 0.16f;
        float h = r * 0.22f;
        // The arc runs from 20 to 160 degrees inside an ellipse whose top is at centerY, drawing
        // the lower curve as a smile.
        canvas.DrawArc(cx - w, centerY, w * 2f, h * 2f, 20f, 140f, false, false);
    }

    // ---------- 文字动画 ----------

    private void DrawAppName(ICanvas canvas, float w, float y)
    {
        float progress = Clamp01((Time - 0.42) / 0.5);
        if (progress <= 0f)
        {
            return;
        }
        float offset = (1f - progress) * 12f;
        canvas.FontSize = 21;
        canvas.FontColor = Colors.White.WithAlpha(0.92f * progress);
        canvas.DrawString(AppName, 0, y + offset, w, 32f, HorizontalAlignment.Center,
            VerticalAlignment.Top, TextFlow.ClipBounds);
    }

    private void DrawSlogan(ICanvas canvas, float w, float y)
    {
        var chars = Slogan.ToCharArray();
        const float charWidth = 32f;
        const float spacing = 5f;
        // The slogan's eight characters take 8 × 32 + 7 × 5 = 291 px, which is centred
        // horizontally.
        float totalWidth = charWidth * chars.Length + spacing * (chars.Length - 1);
        float startX = (w - totalWidth) / 2f;
        canvas.FontSize = 27;

        for (int i = 0; i < chars.Length; i++)
        {
            // Each character starts 0.075 s after the previous one. The last begins at 1.445 s and
            // is fully shown at about 1.8 s.
            float progress = Clamp01((Time - 0.92 - i * 0.075) / 0.36);
            if (progress <= 0f)
            {
                continue;
            }
            // Alpha reaches 1 at about 59% of each character's progress. The dot below it waits
            // for progress to reach 1.
            float alpha = (float)Math.Min(1.0, progress * 1.7);
            float offset = (1f - alpha) * 15f;
            float x = startX + i * (charWidth + spacing);
            canvas.FontColor = Colors.White.WithAlpha(alpha);
            canvas.DrawString(chars[i].ToString(), x, y + offset, charWidth, 40f,
                HorizontalAlignment.Center, VerticalAlignment.Top, TextFlow.ClipBounds);

            if (progress >= 1f)
            {
                // 字符完全出现后，在其下方点缀一个小圆点
                canvas.FillColor = Colors.White.WithAlpha(0.85f);
                canvas.FillCircle(x + charWidth / 2f, y + 46f, 2.6f);
            }
        }
    }

    private void DrawEnglishName(ICanvas canvas, float w, float y)
    {
        float progress = Clamp01((Time - 1.7) / 0.55);
        if (progress <= 0f)
        {
            return;
        }
        canvas.FontSize = 13;
        canvas.FontColor = Colors.White.WithAlpha(0.72f * progress);
        canvas.DrawString(EnglishName, 0, y, w, 24f, HorizontalAlignment.Center,
            VerticalAlignment.Top, TextFlow.ClipBounds);
    }

    // ---------- 进度指示 ----------

    private void DrawProgress(ICanvas canvas, float w, float h)
    {
        // 不确定进度：短条左右扫动；有确定进度时取两者较大者
        float barWidth = MathF.Min(w * 0.34f, 230f);
        float startX = (w - barWidth) / 2f;
        float barY = h - 92f;
        float barHeight = 8f;

        // 底色
        canvas.FillColor = Colors.White.WithAlpha(0.26f);
        canvas.FillRoundedRectangle(startX, barY, barWidth, barHeight, barHeight / 2f);

        // The sweep runs from 0 to 1 every 2 s. Taking the larger of the sweep and the real
        // progress keeps the bar moving even when a step is slow.
        float sweep = (float)(Time * 0.5 % 1.0);
        float p = MathF.Max((float)Progress, sweep);
        // The width never drops below the bar height, so the rounded fill is always at least a
        // full circle.
        float fillWidth = MathF.Max(barHeight, barWidth * p);
        canvas.FillColor = Colors.White.WithAlpha(0.95f);
        canvas.FillRoundedRectangle(startX, barY, fillWidth, barHeight, barHeight / 2f);
    }

    // ---------- 数学工具 ----------

    private static float Clamp01(double t)
        => (float)(t < 0 ? 0 : t > 1 ? 1 : t);

    private static float EaseOutBack(float t)
    {
        const float c1 = 1.70158f;
        const float c3 = c1 + 1f;
        float x = t - 1f;
        // Starts at 0 (1 - 2.70158 + 1.70158) and ends at 1, but peaks near 1.1 around t ≈ 0.58,
        // which gives the shield its pop-out overshoot.
        return 1f + c3 * x * x * x + c1 * x * x;
    }
}

/// <summary>
/// SplashPage 代码后端。GraphicsView 驱动动画（约 30fps），同时执行真实初始化任务
///（设置 / 护眼 / 账号 / 时长 / 守护服务），启动页总共至少停留 2.6 秒再淡出
///进入首页或欢迎引导页。
/// </summary>
public partial class SplashPage : ContentPage
{
    private IDispatcherTimer? _timer;
    private bool _started;
    private bool _finished;
    private readonly SplashDrawable _drawable = new();
    private readonly DateTime _start = DateTime.Now;
    private static readonly TimeSpan MinDuration = TimeSpan.FromSeconds(2.6);

    public SplashPage()
    {
        InitializeComponent();
        // 启动页全屏沉浸展示，不需要导航栏。
        NavigationPage.SetHasNavigationBar(this, false);
        SplashView.Drawable = _drawable;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        StartAnimation();
        _ = InitializeAsync();
    }

    private void StartAnimation()
    {
        // OnAppearing can run more than once. This flag keeps only one timer ticking.
        if (_started)
        {
            return;
        }
        _started = true;
        _timer = Dispatcher.CreateTimer();
        // 33 ms gives roughly 30 frames per second.
        _timer.Interval = TimeSpan.FromMilliseconds(33);
        _timer.Tick += (_, _) =>
        {
            // 每帧由绝对时间计算动画相位，避免定时器抖动导致动画忽快忽慢。
            _drawable.Time = (DateTime.Now - _start).TotalSeconds;
            SplashView.Invalidate();
        };
        _timer.Start();
    }

    // ---------- 真实初始化 ----------

    private async Task InitializeAsync()
    {
        var steps = new (string Name, Func<Task> Action)[]
        {
            ("读取本地设置", () => ServiceProvider.Get<ISettingsService>().LoadAsync()),
            ("准备护眼滤镜", () => { EyeCare.Refresh(); return Task.CompletedTask; }),
            ("检查账号状态", () => ServiceProvider.Get<IAccountService>().EnsureAccountAsync()),
            ("启动时长守护", () => { ServiceProvider.Get<IScreenTimeService>().Start(); return Task.CompletedTask; }),
            ("连接家长服务器", () => { ServiceProvider.Get<ILiveSyncService>().Start(); return Task.CompletedTask; }),
            ("进入儿童模式", () => ServiceProvider.Get<IKioskService>().EnterKioskAsync()),
        };

        for (int i = 0; i < steps.Length; i++)
        {
            try
            {
                // Steps are awaited one after another in this order. Each one finishes or fails
                // before the next starts.
                await steps[i].Action();
            }
            catch
            {
                // 单个初始化任务失败不应该阻止整个启动流程。
            }

            // Progress advances even after a failed step, so the bar still reaches 1. With six
            // steps it is 0.5 after the third.
            _drawable.Progress = (i + 1.0) / steps.Length;
        }

        await FinishAsync();
    }

    // ---------- 跳转 ----------

    private async Task FinishAsync()
    {
        // InitializeAsync runs on every OnAppearing. This flag lets only the first completion
        // navigate.
        if (_finished)
        {
            return;
        }
        _finished = true;

        // 初始化提前完成时，等待补足最小停留时间。
        var elapsed = DateTime.Now - _start;
        if (elapsed < MinDuration)
        {
            // For example, if startup took 1.1 s, the page waits another 1.5 s.
            await Task.Delay(MinDuration - elapsed);
        }

        // The timer stops before the fade, so no further frames are requested for a page that is
        // about to be replaced.
        _timer?.Stop();

        try
        {
            await this.FadeTo(0, 240);
        }
        catch
        {
            // 淡出动画失败时直接切页。
        }

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // 首次启动进入欢迎引导页，之后直接进入首页。
            Page first = Preferences.Get("onboarding_done", false)
                ? new HomePage()
                : new OnboardingPage();
            // 根以 NavigationPage 承载：之后各子页的推入 / 弹出才有滑动切换动画。
            var nav = new NavigationPage(first);
            // The root page is swapped only when a window exists. With none, nothing is replaced.
            if (Application.Current is { } app && app.Windows.Count > 0)
            {
                app.Windows[0].Page = nav;
            }
        });

        // 切页后再次进入儿童模式。
        try
        {
            await ServiceProvider.Get<IKioskService>().EnterKioskAsync();
        }
        catch
        {
            // 进入失败时保持普通窗口可用。
        }
    }

    /// <summary>
    /// Returning true consumes the back press.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // 启动动画阶段屏蔽返回，避免半途被离开页面。
        return true;
    }
}
