using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>打开家长允许的应用或网址。</summary>
public interface IAppLauncherService
{
    Task LaunchAsync(AppItem app);
}
