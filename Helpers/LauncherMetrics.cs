namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 应用桌面启动器的响应式网格度量：窗口/屏宽 → 一行放几格 + 单格边长。
/// 把度量做纯函数，阈值可回归。
/// </summary>
public static class LauncherMetrics
{
    /// <summary>格子左右 Margin 的总和（每边 6px * 2）。</summary>
    public const double ItemMarginH = 12;

    /// <summary>格子边长下限。</summary>
    public const double MinTile = 56;

    /// <summary>格子边长上限。</summary>
    public const double MaxTile = 132;

    /// <summary>
    /// 可用内容宽度 → 一行几格：&lt;420 为 4，&lt;700 为 5，&lt;980 为 6，&lt;1360 为 7，其余 8。
    /// </summary>
    public static int SpanFor(double contentWidth)
    {
        // Thresholds apply with the upper bound exclusive: exactly 420 already gives 5 per row.
        if (contentWidth < 420) return 4;
        if (contentWidth < 700) return 5;
        if (contentWidth < 980) return 6;
        if (contentWidth < 1360) return 7;
        return 8;
    }

    /// <summary>可用宽度 → 单格边长；下限兜住窄窗/旋转竖屏，上限防止宽窗格子不合直觉。</summary>
    public static double TileFor(double contentWidth)
    {
        if (contentWidth <= 0) return MinTile;
        int span = SpanFor(contentWidth);
        // Example: width 800 gives span 6, floor(133.3) = 133, minus 12 minus 1 is 120, which lies
        // within [56, 132].
        return Math.Clamp(Math.Floor(contentWidth / span) - ItemMarginH - 1, MinTile, MaxTile);
    }
}
