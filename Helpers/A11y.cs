using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 无障碍/反馈基础设施。不靠视觉强化判断，靠「震动 + 颜色变化 + 语音」三通道冗余编码，
/// 保证视障、失聪、色盲孩子都能拿到同一份反馈。
/// </summary>
public static class A11y
{
    /// <summary>点击一个按钮时的震动反馈。</summary>
    public static void Tap() => Vibrate(HapticFeedbackType.Click);

    /// <summary>成功（答对、打勾）的震动反馈。</summary>
    public static void Success() => Vibrate(HapticFeedbackType.LongPress);

    /// <summary>失败（答错、撤销）的震动反馈。</summary>
    public static void Fail()
    {
        Vibrate(HapticFeedbackType.Click);
        // The second click 130 ms later makes failure a double pulse, distinguishable by touch
        // alone from the single tap.
        _ = Task.Run(async () => { await Task.Delay(130); Vibrate(HapticFeedbackType.Click); });
    }

    private static void Vibrate(HapticFeedbackType type)
    {
        // Devices without haptics throw here; feedback is best effort and must never break the
        // caller.
        try { HapticFeedback.Default.Perform(type); } catch { }
    }

    /// <summary>
    /// 朗读一句话 —— 对视障/文盲孩子，语音本身必须是完整的反馈。
    /// </summary>
    public static Task SayAsync(string text) => Tts.SpeakAsync(text, "zh");

    /// <summary>
    /// 视觉闪烁 —— 色盲/失聪孩子靠颜色变化确认自己点中了什么。
    /// </summary>
    public static async Task FlashAsync(VisualElement el, Color color, int holdMs = 200)
    {
        // Captured before the change so finally restores it even if the delay is interrupted.
        var origin = el.BackgroundColor;
        try
        {
            el.BackgroundColor = color;
            await Task.Delay(holdMs);
        }
        catch { }
        finally { try { el.BackgroundColor = origin; } catch { } }
    }

    /// <summary>解析颜色字符串，失败退回安全主色。</summary>
    public static Color ColorOf(string hex)
    {
        // A malformed or null hex falls back to a fixed purple rather than throwing.
        try { return Color.FromArgb(hex); }
        catch { return Color.FromArgb("#7E57C2"); }
    }
}
