using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Models;

/// <summary>特教版情绪卡片条目。</summary>
public class EmotionCard
{
    public string Face { get; init; } = "";
    public string Name { get; init; } = "";
    public string Scene { get; init; } = "";
    public string Accent { get; init; } = "#7E57C2";
    /// <summary>
    /// The colour is parsed again on every read, and an empty or unparseable Accent gives the
    /// purple fallback.
    /// </summary>
    public Color AccentColor => SpecialColors.Parse(Accent);
}

/// <summary>特教版课程模块条目。</summary>
public class SpecialModule
{
    public SpecialTrack Track { get; init; }
    public string Emoji { get; init; } = "⭐";
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string Accent { get; init; } = "#7E57C2";
    public string Goal { get; init; } = "";
    public string Mechanism { get; init; } = "";
    public string Dose { get; init; } = "";
    public string Tip { get; init; } = "";
    /// <summary>
    /// The colour is parsed on every read through the same fallback rule as EmotionCard.
    /// </summary>
    public Color AccentColor => SpecialColors.Parse(Accent);
}

/// <summary>特教版手语词条。</summary>
public class SignWord
{
    public string Word { get; init; } = "";
    public string Pinyin { get; init; } = "";
    public string Emoji { get; init; } = "";
    /// <summary>手语打法（手形图示说明）。</summary>
    public string HandShape { get; init; } = "";
    /// <summary>口型提示（情绪等词汇需要配合口型）。</summary>
    public string MouthHint { get; init; } = "";
    public string Accent { get; init; } = "#26A69A";
    /// <summary>
    /// Parse falls back to purple, not to this class's teal default, so an Accent set to empty or
    /// invalid text turns purple.
    /// </summary>
    public Color AccentColor => SpecialColors.Parse(Accent);
}

internal static class SpecialColors
{
    /// <summary>
    /// Accepts any form that Color.FromArgb takes. Null, whitespace or text it rejects returns
    /// #7E57C2 instead of throwing.
    /// </summary>
    public static Color Parse(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
            return Color.FromArgb("#7E57C2");
        try
        {
            return Color.FromArgb(hex);
        }
        catch
        {
            return Color.FromArgb("#7E57C2");
        }
    }
}
