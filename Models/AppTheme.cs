using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Models;

/// <summary>家长可选的儿童界面风格（渐变配色 + emoji + 强调色）</summary>
public class AppTheme
{
    /// <summary>
    /// These defaults describe the sunshine theme, so a theme constructed without values falls back
    /// to it.
    /// </summary>
    public string Id { get; init; } = "sunshine";
    public string Name { get; init; } = "暖阳";
    public string Emoji { get; init; } = "☀️";
    /// <summary>Android 版配套的抽屉背景图文件名（转 Android 时对应 drawable，如 theme_sunshine）</summary>
    public string BackgroundFile { get; init; } = "theme_sunshine.png";
    /// <summary>
    /// Each theme gets its own brush instances; themes built without gradients keep empty brushes.
    /// </summary>
    public LinearGradientBrush HeaderGradient { get; init; } = new();
    public LinearGradientBrush TileGradient { get; init; } = new();
    public Color Accent { get; init; } = Colors.Orange;
    public Color Ink { get; init; } = Colors.Brown;
}
