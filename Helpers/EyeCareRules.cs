using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 护眼的纯规则层——「这一刻该不该开、护色层该多深」只靠数据回答。
/// 不在 UI 里判护眼，整个调用链无副作用可测。
/// </summary>
public static class EyeCareRules
{
    // 护色层透明度上限，设置页与此共用，别各写一个数。
    public const double MaxOpacity = 0.55;

    /// <summary>现在是否处于「应该开」的状态：手动开优先；自动时段覆盖跨午夜（如 21→07）。</summary>
    public static bool IsEffectivelyOn(ChildSettings s)
    {
        // Null settings are treated as off.
        if (s == null) return false;
        if (s.EyeCareEnabled) return true;
        if (!s.EyeCareAutoEnabled) return false;

        int h = DateTime.Now.Hour, a = s.EyeCareAutoStartHour, b = s.EyeCareAutoEndHour;
        // Equal start and end hours mean the window covers the whole day, not an empty one.
        if (a == b) return true;                              // 端点相同按全天算
        // End hour exclusive; with 21 to 7, hours 21 to 23 and 0 to 6 are on and 7 is off.
        return a < b ? h >= a && h < b                        // 同日：[a, b)
                     : h >= a || h < b;                       // 跨午夜：[a, 24) ∪ [0, b)
    }

    /// <summary>实时强度 0..1 → 最终护色透明度。</summary>
    public static double ToOpacity(double intensity) => Math.Clamp(intensity, 0, 1) * MaxOpacity;

    /// <summary>
    /// Formats hours with two digits, e.g. 9 and 7 give "09:00 - 07:00".
    /// </summary>
    public static string DescribeRange(ChildSettings s) => $"{s.EyeCareAutoStartHour:00}:00 - {s.EyeCareAutoEndHour:00}:00";
}
