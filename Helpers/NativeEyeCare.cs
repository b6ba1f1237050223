using Grid = Microsoft.UI.Xaml.Controls.Grid;
using Rectangle = Microsoft.UI.Xaml.Shapes.Rectangle;
using SolidColorBrush = Microsoft.UI.Xaml.Media.SolidColorBrush;
using Color = Windows.UI.Color;
using Visibility = Microsoft.UI.Xaml.Visibility;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 在 WinUI 原生窗口根上叠加护眼染色层。
/// </summary>
public static class NativeEyeCare
{
    private static Grid? _host;
    private static Rectangle? _rect;

    /// <summary>
    /// Places the original window content and a tint rectangle in one Grid so the tint covers the
    /// whole window without taking input.
    /// </summary>
    public static void Apply(object? windowObj, bool on, double opacity)
    {
        try
        {
            if (windowObj is not Microsoft.Maui.Controls.Window w)
            {
                return;
            }
            // Needs a MAUI Window that already has a native WinUI window with content; otherwise
            // does nothing.
            if (w.Handler?.PlatformView is not Microsoft.UI.Xaml.Window nw || nw.Content == null)
            {
                return;
            }

            // A single rectangle is shared by all calls, so the overlay follows the most recent
            // window passed in.
            if (_rect == null)
            {
                _rect = new Rectangle
                {
                    IsHitTestVisible = false,
                    Fill = new SolidColorBrush(Color.FromArgb(255, 0xFF, 0x9A, 0x3C)),
                    Opacity = 0,
                    Visibility = Visibility.Collapsed,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
            }

            // Rewraps whenever the content is no longer our grid, e.g. after another window is
            // passed in or the page content is replaced; the rectangle is added last so it draws
            // above the content.
            if (_host == null || nw.Content != _host)
            {
                var original = nw.Content;
                var grid = new Grid();
                nw.Content = grid;
                grid.Children.Add(original);
                grid.Children.Add(_rect);
                _host = grid;
            }

            // Opacity is set even when turning off, so the next switch-on reuses the last level.
            _rect.Opacity = opacity;
            _rect.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }
        catch
        {
            // 护眼原生叠加失败不影响主流程
        }
    }
}
