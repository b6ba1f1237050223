/*
 * Tracks how long the app has run today against the daily limit from settings, using a one-second
 * timer and a per-day seconds total in Preferences. Start opens a session; each tick measures the
 * session length, and Recompute adds it to the stored total to derive Remaining. Crossing the
 * limit sets IsLockedOut and raises LimitReached on the main thread. Stop and the limit crossing
 * fold the session into the stored total and restart the session clock.
 */
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 今日屏幕时间统计（本地计时，不依赖系统权限）：
/// 启动时开始累计 → 每秒重算今日剩余时间 → 触顶触发 LimitReached → 锁定。
/// 已用时间按本地日期分桶存储到 Preferences，跨日自动从零开始。
/// </summary>
public class ScreenTimeService : IScreenTimeService
{
    private System.Timers.Timer? _timer;
    private DateTime _sessionStart;
    private double _sessionAccumSeconds;
    private readonly object _sync = new();

    /// <summary>当日约定剩余时间（扣掉已用 + 本次会话）；触顶时为 0。</summary>
    public TimeSpan Remaining { get; private set; } = TimeSpan.FromHours(1);

    /// <summary>已触及今日时限；为 true 后页面应切换到锁屏视图。</summary>
    public bool IsLockedOut { get; private set; }

    /// <summary>监听计时器收到这个信号后切换到锁屏视图。</summary>
    public event EventHandler? LimitReached;

    public void Start()
    {
        lock (_sync)
        {
            if (_timer is not null) return; // 已经在跑，避免重复
            IsLockedOut = false;
            _sessionStart = DateTime.Now;
            _sessionAccumSeconds = 0;
            _timer = new System.Timers.Timer(1_000); // 1 秒一跳，便于触顶时迅速响应
            _timer.Elapsed += OnTick;
            _timer.Start();
            Recompute();
        }
    }

    public void Stop()
    {
        lock (_sync)
        {
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
            PersistUsed();
        }
    }

    /// <summary>家长手动解锁：清零今日已用并重新开始本次会话计时。</summary>
    public void ResetToday()
    {
        lock (_sync)
        {
            // Removing today's key while zeroing the session puts today's used time back at zero.
            Preferences.Default.Remove(UsedKey());
            IsLockedOut = false;
            _sessionStart = DateTime.Now;
            _sessionAccumSeconds = 0;
            Recompute();
        }
    }

    private void OnTick(object? sender, System.Timers.ElapsedEventArgs e)
    {
        lock (_sync)
        {
            var now = DateTime.Now;
            if (now.Date != _sessionStart.Date)
            {
                // 跨日：午夜前的部分归入前一天，新的一天从零开始并解除锁定
                var prevKey = "kids_used_" + _sessionStart.ToString("yyyyMMdd");
                // Seconds from session start up to midnight go to the previous day's key; a
                // session begun at 23:50 adds 600 seconds there and then restarts at midnight.
                Preferences.Default.Set(prevKey, Preferences.Default.Get(prevKey, 0d) + (now.Date - _sessionStart).TotalSeconds);
                _sessionStart = now.Date;
                IsLockedOut = false;
            }
            _sessionAccumSeconds = (now - _sessionStart).TotalSeconds;
        }
        Recompute();
    }

    private void Recompute()
    {
        double limitSeconds;
        double usedSeconds;
        lock (_sync)
        {
            var settings = ServiceProvider.Get<ISettingsService>();
            // A limit of zero or less disables locking, as the checks below show.
            limitSeconds = TimeSpan.FromMinutes(settings.Current.DailyLimitMinutes).TotalSeconds;
            usedSeconds = LoadUsedSeconds() + _sessionAccumSeconds;
        }
        Remaining = TimeSpan.FromSeconds(Math.Max(0, limitSeconds - usedSeconds));

        // Example: a 30-minute limit is 1800 s; with 1700 s stored and 100 s in session, used
        // reaches 1800 and the lock fires once, after which later ticks skip this branch while
        // IsLockedOut stays set.
        if (!IsLockedOut && limitSeconds > 0 && usedSeconds >= limitSeconds)
        {
            IsLockedOut = true;
            PersistUsed();
            // 计时器跳在线程池上；锁屏要推页面，事件回到 UI 线程再发。
            MainThread.BeginInvokeOnMainThread(() => LimitReached?.Invoke(this, EventArgs.Empty));
        }
        else if (IsLockedOut && (limitSeconds <= 0 || usedSeconds < limitSeconds))
        {
            // 家长加了时间（或取消了时限）：解除锁定，再用完时重新触发。
            IsLockedOut = false;
        }
    }

    private double LoadUsedSeconds()
    {
        return Preferences.Default.Get(UsedKey(), 0d);
    }

    private void PersistUsed()
    {
        var key = UsedKey();
        // Today's stored total plus the live session becomes the new stored total.
        var total = LoadUsedSeconds() + _sessionAccumSeconds;
        Preferences.Default.Set(key, total);
        _sessionStart = DateTime.Now;          // 归仓后下一个会话从现在起算，避免重复累计
        _sessionAccumSeconds = 0;
    }

    // 当日按本地日期分桶；跨日自动归零。
    private static string UsedKey() => "kids_used_" + DateTime.Now.ToString("yyyyMMdd");
}
