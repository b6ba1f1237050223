using System.Collections.Generic;

namespace KidsSafeDesktop.Models
{
    /// <summary>
    /// Plain data for one safety topic. Color uses the same "#RRGGBB" form as PoemData.ColorOf.
    /// </summary>
    public class SafetyTopic
    {
        public string Emoji { get; init; } = "🛡️";
        public string Title { get; init; } = string.Empty;
        public string Color { get; init; } = "#E53935";
        public List<SafetyTip> Tips { get; init; } = new();
    }

    /// <summary>
    /// The defaults mean an object initializer may omit Emoji and still render.
    /// </summary>
    public class SafetyTip
    {
        public string Emoji { get; init; } = "💡";
        public string Text { get; init; } = string.Empty;
    }
}
