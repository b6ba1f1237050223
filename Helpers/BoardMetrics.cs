using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 「人人自适屏幕」的共享度量：让游戏棋盘在手机/平板/大屏/任意分辨率都「自动占满又不撑出」。
/// </summary>
public static class BoardMetrics
{
    /// <summary>
    /// 把一个 <paramref name="cols"/> × <paramref name="rows"/> 的矩形 (正方格) 塞进可用尺寸
    /// <paramref name="availWidth"/> × <paramref name="availHeight"/>。
    /// 返回值就是「最合适的格子边长 (px)」，已夹紧到 [<paramref name="minCell"/>, <paramref name="maxCell"/>]。
    /// </summary>
    public static double Fit(double availWidth, double availHeight, int cols, int rows,
        double minCell, double maxCell)
    {
        // Zero or negative grid dimensions would divide by zero, so the minimum cell is returned.
        if (cols <= 0 || rows <= 0) return minCell;
        double byW = availWidth / cols;
        double byH = availHeight / rows;
        // 宽高都不超出：格子边长取两者较小的；再向下取整，避免亚像素导致的 1px 溢出
        double cell = Math.Floor(Math.Min(byW, byH));
        // NaN or infinite values arise from non-finite or negative available sizes; fall back to
        // minCell before clamping.
        if (double.IsNaN(cell) || double.IsInfinity(cell) || cell <= 0) cell = minCell;
        // Clamping can exceed the available space when minCell is larger than the fit, e.g. 300
        // wide over 10 columns gives 30, raised to a minCell of 40.
        return Math.Clamp(cell, minCell, maxCell);
    }

    /// <summary>
    /// 基于主屏逻辑分辨率估算「游戏区可用矩形」。控件树还没排版完的极早期用它兜底。
    /// </summary>
    public static (double width, double height) EstimateByScreen(double widthPadding = 24, double heightChrome = 210)
    {
        try
        {
            var d = DeviceDisplay.MainDisplayInfo; // 物理像素
            // Converts physical pixels to logical units; a density of 0 is treated as 1 to avoid
            // division by zero.
            double scale = d.Density <= 0 ? 1.0 : d.Density;
            // Example: 1080 px at density 3 gives 360, minus 24 padding gives 336.
            double w = d.Width / scale - widthPadding;
            double h = d.Height / scale - heightChrome;
            return (w, h);
        }
        catch
        {
            return (360, 460); // 取不到屏幕信息时的兜底
        }
    }
}
