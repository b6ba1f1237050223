using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>账号（离线优先，可连家长端服务器）。</summary>
public interface IAccountService
{
    UserAccount Current { get; }
    event EventHandler? Changed;
    Task EnsureAccountAsync();
    Task ConnectServerAsync(string url, string username, string secret);
    Task DisconnectAsync();
    Task UpdateProfileAsync(string name, string avatar);
}
