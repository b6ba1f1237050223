using System;

namespace KidsSafeDesktop.Models
{
    /// <summary>游戏/内容完成后的奖励提示（星星 + 一句鼓励）</summary>
    public class RewardOutcome
    {
        /// <summary>"game" | "poem" | "safety"</summary>
        public string Kind { get; init; } = "game";

        /// <summary>游戏 emoji 或诗词分类 emoji</summary>
        public string Emoji { get; init; } = "🎉";

        /// <summary>游戏名 / 诗名 / 话题名</summary>
        public string Title { get; init; } = string.Empty;

        /// <summary>主要鼓励语（大字体显示）</summary>
        public string Headline { get; init; } = "太棒了！";

        /// <summary>结果说明（x%、ms、完成度）</summary>
        public string Detail { get; init; } = string.Empty;

        /// <summary>本次表现星星（0~5）</summary>
        public int Stars { get; init; } = 3;

        /// <summary>本次获得的星星数量（0 = 今天已奖过；家长看记录判断）</summary>
        public int Award { get; init; } = 1;

        /// <summary>星星行（如 "⭐⭐⭐☆☆"）</summary>
        public string StarRow => BuildStars(Stars);

        /// <summary>"+1" / "0"，本次真正写入了多少颗</summary>
        public string AwardText => Award > 0 ? $"+{Award}" : "0";

        /// <summary>进度/鼓励行</summary>
        public string Encourage { get; init; } = string.Empty;

        /// <summary>下一段"该去完成"的提示</summary>
        public string NextTip { get; init; } = string.Empty;

        /// <summary>诗词场景用于跳转的 Poem.Title 或游戏 id</summary>
        public string SourceId { get; init; } = string.Empty;

        /// <summary>
        /// This compares the exact lowercase string "game". Any other casing counts as not a game.
        /// </summary>
        public bool IsGame => Kind == "game";
        /// <summary>
        /// Kept consistent with AwardText: anything up to and including zero means nothing was
        /// written.
        /// </summary>
        public bool HasAward => Award > 0;

        /// <summary>
        /// Always returns exactly 5 symbols. Out-of-range input is clamped first, so 7 gives five ⭐
        /// and -1 gives five ☆.
        /// </summary>
        private static string BuildStars(int n)
        {
            // Without the clamp, a value above 5 would make 5 - n negative, and the string
            // constructor would throw.
            n = Math.Clamp(n, 0, 5);
            // For example, n = 3 gives "⭐⭐⭐☆☆".
            return new string('⭐', n) + new string('☆', 5 - n);
        }
    }
}
