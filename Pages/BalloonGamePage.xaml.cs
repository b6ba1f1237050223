using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public class BalloonDrawable : IDrawable
{
    public BalloonGameViewModel? Vm { get; set; }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // 背景：浅蓝
        var bg = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
        bg.GradientStops.Add(new GradientStop(Color.FromArgb("#B3E5FC"), 0f));
        bg.GradientStops.Add(new GradientStop(Color.FromArgb("#E1F5FE"), 1f));
        // The whole dirty rectangle is repainted first, so balloons from the previous frame are
        // covered.
        canvas.SetFillPaint(bg, dirtyRect);
        canvas.FillRectangle(dirtyRect);

        if (Vm == null) return;
        foreach (var b in Vm.Balloons)
            DrawBalloon(canvas, b);
    }

    private static void DrawBalloon(ICanvas canvas, Balloon b)
    {
        if (b.Popped)
        {
            canvas.FillColor = Color.FromArgb("#FFD54F");
            // A popped balloon becomes eight dots spaced 45° apart on a circle of 1.2 R, each dot
            // 0.18 R across; with R = 40 that is a ring of radius 48 and dots of radius 7.2.
            for (var i = 0; i < 8; i++)
            {
                var ang = i * MathF.PI / 4f;
                canvas.FillCircle(b.X + MathF.Cos(ang) * b.R * 1.2f, b.Y - MathF.Sin(ang) * b.R * 1.2f, b.R * 0.18f);
            }
            return;
        }
        // 绳子
        canvas.StrokeColor = Color.FromArgb("#90A4AE");
        canvas.StrokeSize = 2f;
        canvas.DrawLine(b.X, b.Y + b.R * 0.9f, b.X, b.Y + b.R * 1.8f);
        // 气球主体
        canvas.FillColor = b.Color;
        canvas.FillEllipse(b.X - b.R, b.Y - b.R, b.R * 2, b.R * 2);
        // 高光
        canvas.FillColor = Colors.White.WithAlpha(0.45f);
        canvas.FillEllipse(b.X - b.R * 0.5f, b.Y - b.R * 0.6f, b.R * 0.5f, b.R * 0.7f);
        // 底部小三角
        canvas.FillColor = b.Color;
        var path = new PathF();
        path.MoveTo(b.X - b.R * 0.16f, b.Y + b.R * 0.85f);
        path.LineTo(b.X + b.R * 0.16f, b.Y + b.R * 0.85f);
        path.LineTo(b.X, b.Y + b.R * 1.1f);
        path.Close();
        canvas.FillPath(path);
    }
}

public partial class BalloonGamePage : ContentPage
{
    private readonly BalloonGameViewModel _vm;
    private readonly IDispatcherTimer _timer;
    private readonly BalloonDrawable _drawable = new();

    public BalloonGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        _vm = new BalloonGameViewModel();
        BindingContext = _vm;

        Canvas.Drawable = _drawable;
        _drawable.Vm = _vm;

        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(33); // ~30fps
        _timer.Tick += OnTick;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // Once the round ends, ticks keep firing but neither move balloons nor repaint, so the
        // final frame stays under the result overlay.
        if (_vm.GameOver) return;
        // Size is pushed every tick rather than once, because the canvas can report zero size when
        // the page first appears and can change later on resize.
        _vm.SetSize((float)Canvas.Width, (float)Canvas.Height);
        // The step is a fixed 0.033 s matching the 33 ms interval, so late ticks slow the game
        // instead of making balloons jump.
        _vm.Update(0.033f);
        Canvas.Invalidate();
    }

    private void OnPointer(object? sender, TouchEventArgs e)
    {
        var p = e.Touches.First();
        _vm.OnTap(new PointF((float)p.X, (float)p.Y));
    }

    private async void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _vm.SetSize((float)Canvas.Width, (float)Canvas.Height);
        _vm.Start();
        _timer.Start();

        var sts = ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>();
        // Subscribed here and removed in OnDisappearing, so a page hidden under another page never
        // reacts to the limit.
        sts.LimitReached += OnLimitReached;
        if (sts.IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer?.Stop();
        var sts = ServiceProvider.Get<KidsSafeDesktop.Services.IScreenTimeService>();
        sts.LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e)
    {
        await GoLockoutAsync();
    }

    private async Task GoLockoutAsync()
    {
        // Both OnAppearing and LimitReached can start a lockout; checking the top of the stack
        // stops a second LockoutPage being pushed.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
