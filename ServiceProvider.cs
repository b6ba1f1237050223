using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace KidsSafeDesktop;

/// <summary>
/// 统一的依赖注入入口。
/// </summary>
public static class ServiceProvider
{
    /// <summary>
    /// Throws if the application has not started or the service is unregistered.
    /// </summary>
    public static TService Get<TService>() where TService : class =>
        IPlatformApplication.Current!.Services.GetRequiredService<TService>();

    /// <summary>
    /// Returns null in either of those cases instead of throwing.
    /// </summary>
    public static TService? GetOrDefault<TService>() where TService : class =>
        IPlatformApplication.Current?.Services.GetService<TService>();
}
