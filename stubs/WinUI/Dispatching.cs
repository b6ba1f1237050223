// Stand-in for the Windows App SDK's Microsoft.UI.Dispatching: DispatcherQueueController,
// DispatcherQueue, DispatcherQueueTimer and DispatcherQueueSynchronizationContext. One queue owns
// one UI thread: callbacks run there in order, and timers tick there between callbacks. MAUI's
// dispatcher on Windows is a thin layer over this queue (see HostDispatcher.cs).
using System.Diagnostics;
using Windows.Foundation;

namespace Microsoft.UI.Dispatching;

public delegate void DispatcherQueueHandler();

public sealed class DispatcherQueueController
{
    private DispatcherQueueController(DispatcherQueue queue) => DispatcherQueue = queue;

    public DispatcherQueue DispatcherQueue { get; }

    /// <summary>Starts a new UI thread with its own queue.</summary>
    public static DispatcherQueueController CreateOnDedicatedThread()
    {
        var queue = new DispatcherQueue();
        queue.Start();
        return new DispatcherQueueController(queue);
    }

    /// <summary>Stops the loop; callbacks still queued are dropped.</summary>
    public void ShutdownQueue() => DispatcherQueue.Stop();
}

public sealed class DispatcherQueue
{
    [ThreadStatic] private static DispatcherQueue? t_current;

    private readonly object _gate = new();
    private readonly Queue<(DispatcherQueueHandler Callback, bool Background)> _items = new();
    private readonly List<DispatcherQueueTimer> _timers = new();
    // Timers started by foreground work since MarkCommand that have not ticked yet.
    private readonly HashSet<DispatcherQueueTimer> _armed = new();
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Thread? _thread;
    private bool _stopping;
    // True while a timer tick (or work queued from one) runs: what it queues is background work.
    private bool _inBackground;
    private int _foreground;
    private long _lastForeground = Stopwatch.GetTimestamp();

    internal DispatcherQueue()
    {
    }

    public static DispatcherQueue? GetForCurrentThread() => t_current;

    public bool HasThreadAccess => Thread.CurrentThread == _thread;

    /// <summary>Completes when the loop has ended.</summary>
    internal Task Completion => _completion.Task;

    /// <summary>Receives what a callback or a tick throws (WinUI would end the app).</summary>
    internal Action<Exception>? UnhandledException { get; set; }

    public bool TryEnqueue(DispatcherQueueHandler callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        lock (_gate)
        {
            if (_stopping)
            {
                return false;
            }
            var background = HasThreadAccess && _inBackground;
            _items.Enqueue((callback, background));
            if (!background)
            {
                _foreground++;
            }
            Monitor.PulseAll(_gate);
            return true;
        }
    }

    public DispatcherQueueTimer CreateTimer() => new(this);

    /// <summary>
    /// True when no work queued from outside a timer tick is waiting or running and none has run
    /// for <paramref name="quiet"/>. Timer ticks (animations, clocks) do not count.
    /// </summary>
    internal bool IsQuiet(TimeSpan quiet)
    {
        lock (_gate)
        {
            return _stopping
                || (_foreground == 0 && Stopwatch.GetElapsedTime(_lastForeground) >= quiet);
        }
    }

    /// <summary>The host starts a new command: from now on, timers started by its work are watched.</summary>
    internal void MarkCommand()
    {
        lock (_gate)
        {
            _armed.Clear();
        }
    }

    /// <summary>True while a timer started since MarkCommand has yet to tick for the first time.</summary>
    internal bool HasArmedTimers
    {
        get
        {
            lock (_gate)
            {
                return _armed.Count > 0;
            }
        }
    }

    /// <summary>True when nothing but timers is waiting.</summary>
    internal bool IsDrained
    {
        get
        {
            lock (_gate)
            {
                return _stopping || _foreground == 0;
            }
        }
    }

    internal void Start()
    {
        _thread = new Thread(Run) { Name = "UI thread", IsBackground = true };
        _thread.Start();
    }

    internal void Stop()
    {
        lock (_gate)
        {
            _stopping = true;
            _items.Clear();
            _timers.Clear();
            Monitor.PulseAll(_gate);
        }
    }

    internal void StartTimer(DispatcherQueueTimer timer)
    {
        lock (_gate)
        {
            timer.Due = Stopwatch.GetTimestamp() + Ticks(timer.Interval);
            if (!_timers.Contains(timer))
            {
                _timers.Add(timer);
            }
            if (HasThreadAccess && !_inBackground)
            {
                _armed.Add(timer);
            }
            Monitor.PulseAll(_gate);
        }
    }

    internal void StopTimer(DispatcherQueueTimer timer)
    {
        lock (_gate)
        {
            _timers.Remove(timer);
            _armed.Remove(timer);
        }
    }

    internal bool IsTimerRunning(DispatcherQueueTimer timer)
    {
        lock (_gate)
        {
            return _timers.Contains(timer);
        }
    }

    private static long Ticks(TimeSpan interval) =>
        (long)(Math.Max(interval.TotalMilliseconds, 1) * Stopwatch.Frequency / 1000);

    private void Run()
    {
        t_current = this;
        while (true)
        {
            DispatcherQueueHandler? work = null;
            DispatcherQueueTimer? tick = null;
            bool background = false;
            lock (_gate)
            {
                while (work == null && tick == null)
                {
                    if (_stopping)
                    {
                        _completion.TrySetResult();
                        return;
                    }
                    if (_items.Count > 0)
                    {
                        (work, background) = _items.Dequeue();
                        break;
                    }
                    var now = Stopwatch.GetTimestamp();
                    DispatcherQueueTimer? next = null;
                    foreach (var t in _timers)
                    {
                        if (next == null || t.Due < next.Due)
                        {
                            next = t;
                        }
                    }
                    if (next != null && next.Due <= now)
                    {
                        tick = next;
                        _armed.Remove(next);
                        if (next.IsRepeating)
                        {
                            next.Due = now + Ticks(next.Interval);
                        }
                        else
                        {
                            _timers.Remove(next);
                        }
                        break;
                    }
                    var wait = next == null
                        ? Timeout.Infinite
                        : (int)Math.Clamp((next.Due - now) * 1000 / Stopwatch.Frequency, 1, int.MaxValue);
                    Monitor.Wait(_gate, wait);
                }
            }

            _inBackground = background || tick != null;
            try
            {
                if (work != null)
                {
                    work();
                }
                else
                {
                    tick!.RaiseTick();
                }
            }
            catch (Exception ex)
            {
                if (UnhandledException is { } report)
                {
                    report(ex);
                }
                else
                {
                    Console.Error.WriteLine("[UI thread] " + ex);
                }
            }
            finally
            {
                _inBackground = false;
                if (work != null && !background)
                {
                    lock (_gate)
                    {
                        _foreground--;
                        _lastForeground = Stopwatch.GetTimestamp();
                    }
                }
            }
        }
    }
}

public sealed class DispatcherQueueTimer
{
    private readonly DispatcherQueue _queue;

    internal DispatcherQueueTimer(DispatcherQueue queue) => _queue = queue;

    internal long Due { get; set; }

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _queue.IsTimerRunning(this);

    public event TypedEventHandler<DispatcherQueueTimer, object?>? Tick;

    public void Start() => _queue.StartTimer(this);

    public void Stop() => _queue.StopTimer(this);

    internal void RaiseTick() => Tick?.Invoke(this, null);
}

/// <summary>
/// Posts to the queue, so an await on the UI thread comes back to it. It also counts the async
/// void methods (event handlers) started under it that have not finished yet.
/// </summary>
public sealed class DispatcherQueueSynchronizationContext : SynchronizationContext
{
    private readonly DispatcherQueue _queue;
    private int _openOperations;

    public DispatcherQueueSynchronizationContext(DispatcherQueue queue) => _queue = queue;

    internal int OpenOperations => Volatile.Read(ref _openOperations);

    public override void OperationStarted() => Interlocked.Increment(ref _openOperations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _openOperations);

    public override void Post(SendOrPostCallback d, object? state) => _queue.TryEnqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (_queue.HasThreadAccess)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception? error = null;
        var queued = _queue.TryEnqueue(() =>
        {
            try { d(state); }
            catch (Exception ex) { error = ex; }
            finally { done.Set(); }
        });
        if (queued)
        {
            done.Wait();
        }
        if (error != null)
        {
            throw error;
        }
    }

    public override SynchronizationContext CreateCopy() => this;
}
