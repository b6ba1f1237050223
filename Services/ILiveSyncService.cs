namespace KidsSafeDesktop.Services;

/// <summary>家长端设置的实时同步（长轮询）。</summary>
public interface ILiveSyncService
{
    bool IsRunning { get; }
    string Status { get; }
    event EventHandler<string>? ConfigUpdated;
    void Start();
    void Stop();
}
