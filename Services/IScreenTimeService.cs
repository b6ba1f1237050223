namespace KidsSafeDesktop.Services;

/// <summary>今日屏幕时间：剩余时间、是否已锁定、触顶事件。</summary>
public interface IScreenTimeService
{
    TimeSpan Remaining { get; }
    bool IsLockedOut { get; }
    event EventHandler? LimitReached;
    void Start();
    void Stop();
}
