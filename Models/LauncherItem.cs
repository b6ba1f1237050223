using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 启动页网格中的一个入口，点击时执行 <see cref="Launch"/>。
/// </summary>
public class LauncherItem
{
    /// <summary>
    /// Defaults keep a tile displayable when the source gives no name, emoji or color.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string Emoji { get; set; } = "⭐";
    public Color Accent { get; set; } = Colors.Gray;

    /// <summary>
    /// 真实应用图标；直接复用 <see cref="AppItem.Icon"/>。
    /// </summary>
    public ImageSource? Icon { get; set; }

    /// <summary>
    /// Lets a binding choose between the real icon and the emoji without needing a null converter.
    /// </summary>
    public bool HasIcon => Icon != null;

    /// <summary>
    /// 对应的应用入口。
    /// </summary>
    public AppItem? App { get; set; }

    /// <summary>
    /// Launch is not set by FromApp; the caller must assign it, or tapping the tile does nothing.
    /// </summary>
    public System.Action? Launch { get; set; }

    /// <summary>
    /// Color.FromArgb parses AccentColor as a hex color string.
    /// </summary>
    public static LauncherItem FromApp(AppItem a)
    {
        // 图标直接取自 AppItem.Icon，这里只做组装。
        return new LauncherItem
        {
            Name = a.Name,
            Emoji = a.Emoji ?? "⭐",
            Accent = Color.FromArgb(a.AccentColor),
            Icon = a.Icon,
            App = a
        };
    }
}
