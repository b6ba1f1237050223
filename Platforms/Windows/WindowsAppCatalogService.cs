using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace KidsSafeDesktop.Platforms.Windows;

/// <summary>
/// Fixed catalog: only these entries are offered, whatever is installed on the machine, so a child
/// cannot reach other programs through it.
/// </summary>
public class WindowsAppCatalogService : IAppCatalogService
{
    public Task<List<AppItem>> GetInstalledAppsAsync()
    {
        return Task.FromResult(new List<AppItem>
        {
            new() { Name = "计算器", LaunchTarget = "calc.exe", Emoji = "🧮", AccentColor = "#2E7D32" },
            new() { Name = "画图", LaunchTarget = "mspaint.exe", Emoji = "🎨", AccentColor = "#AD1457" },
            new() { Name = "记事本", LaunchTarget = "notepad.exe", Emoji = "📝", AccentColor = "#1565C0" },
            new() { Name = "照片", LaunchTarget = "ms-photos:", Emoji = "🖼️", AccentColor = "#00838F" },
            new() { Name = "儿童学习网", LaunchTarget = "https://kids.nationalgeographic.com", Emoji = "🔤", AccentColor = "#EF6C00" },
            new() { Name = "儿童编程", LaunchTarget = "https://scratch.mit.edu", Emoji = "💻", AccentColor = "#6A1B9A" }
        });
    }

    /// <summary>
    /// No icons are supplied; callers get null and fall back to each entry's Emoji and AccentColor.
    /// </summary>
    public Task<ImageSource?> GetAppIconAsync(string packageName) => Task.FromResult<ImageSource?>(null);
}
