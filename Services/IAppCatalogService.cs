using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>本机已安装应用及图标（家长挑选允许的应用）。</summary>
public interface IAppCatalogService
{
    Task<List<AppItem>> GetInstalledAppsAsync();
    Task<ImageSource?> GetAppIconAsync(string packageName);
}
