// Stand-in for MAUI's Windows dispatching layer (Microsoft.Maui.Dispatching.Dispatcher and
// DispatcherProvider over a WinUI DispatcherQueue, and the PlatformTicker that drives animations
// from the UI thread). Plain net10.0 MAUI has no dispatcher at all.
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;
using Microsoft.UI.Dispatching;

namespace KidsSafeDesktop.Stubs;

/// <summary>The UI thread's dispatcher: IsDispatchRequired is true on every other thread.</summary>
public sealed class HostDispatcher : IDispatcher
{
    private readonly DispatcherQueue _queue;

    public HostDispatcher(DispatcherQueue queue) => _queue = queue;

    public bool IsDispatchRequired => !_queue.HasThreadAccess;

    public bool Dispatch(Action action) => _queue.TryEnqueue(() => action());

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = _queue.CreateTimer();
        timer.Interval = delay;
        timer.IsRepeating = false;
        timer.Tick += (_, _) => action();
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostDispatcherTimer(_queue.CreateTimer());
}

/// <summary>Answers the UI thread's dispatcher on the UI thread and null elsewhere, as on Windows.</summary>
public sealed class HostDispatcherProvider : IDispatcherProvider
{
    private readonly DispatcherQueue _queue;
    private readonly HostDispatcher _dispatcher;

    public HostDispatcherProvider(DispatcherQueue queue)
    {
        _queue = queue;
        _dispatcher = new HostDispatcher(queue);
    }

    public IDispatcher? GetForCurrentThread() => _queue.HasThreadAccess ? _dispatcher : null;
}

/// <summary>A MAUI timer whose ticks run on the UI thread.</summary>
public sealed class HostDispatcherTimer : IDispatcherTimer
{
    private readonly DispatcherQueueTimer _timer;

    public HostDispatcherTimer(DispatcherQueueTimer timer)
    {
        _timer = timer;
        _timer.Tick += (_, _) => Tick?.Invoke(this, EventArgs.Empty);
    }

    public TimeSpan Interval
    {
        get => _timer.Interval;
        set => _timer.Interval = value;
    }

    public bool IsRepeating
    {
        get => _timer.IsRepeating;
        set => _timer.IsRepeating = value;
    }

    public bool IsRunning => _timer.IsRunning;

    public event EventHandler? Tick;

    public void Start() => _timer.Start();

    public void Stop() => _timer.Stop();
}

/// <summary>Animation frames at 60 per second on the UI thread.</summary>
public sealed class HostTicker : Ticker
{
    private readonly DispatcherQueueTimer _timer;

    public HostTicker(DispatcherQueue queue)
    {
        _timer = queue.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
        _timer.Tick += (_, _) => Fire?.Invoke();
    }

    public override bool IsRunning => _timer.IsRunning;

    public override void Start() => _timer.Start();

    public override void Stop() => _timer.Stop();
}
