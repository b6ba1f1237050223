namespace KidsSafeDesktop.Services;

/// <summary>家长端服务器：登录与拉取设置。</summary>
public interface IServerSyncService
{
    string Status { get; }
    Task<bool> LoginAsync(string username, string secret);
    Task<bool> PullAsync();
}
