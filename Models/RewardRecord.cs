using System;

namespace KidsSafeDesktop.Models
{
    /// <summary>星星奖励记录 —— 让家长能看到"孩子今天/这周有没有认真玩"</summary>
    public class StarRecord
    {
        /// <summary>
        /// Stamped in local time when the record is created.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
        public string SourceId { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Emoji { get; set; } = "⭐";
        /// <summary>
        /// The code does not enforce these values. Any string is accepted.
        /// </summary>
        public string Kind { get; set; } = "game";             // game | poem | safety
        public int Stars { get; set; }                         // 本次获得/记录的星星
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// The year is omitted, so records from different years sort and read the same. For
        /// example, the 5th of March at 14:07 shows as "03-05 14:07".
        /// </summary>
        public string TimeText => Time.ToString("MM-dd HH:mm");
        /// <summary>
        /// Positive values get a plus sign. Zero and negative values print as-is, for example 3
        /// shows as "+3", 0 as "0" and -2 as "-2".
        /// </summary>
        public string StarsText => Stars > 0 ? $"+{Stars}" : Stars.ToString();
        public bool IsPositive => Stars > 0;
    }

    /// <summary>徽章/成就</summary>
    public class StarBadge
    {
        public string Id { get; init; } = string.Empty;
        public string Emoji { get; init; } = "🎖️";
        public string Name { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
        public bool Unlocked { get; set; }
        public DateTime? UnlockedAt { get; set; }
        public string Progress { get; set; } = string.Empty;   // 例 "3/7 集"
        /// <summary>
        /// A locked badge always shows the padlock instead of its own emoji.
        /// </summary>
        public string LockEmoji => Unlocked ? Emoji : "🔒";
        /// <summary>
        /// A locked badge shows its Progress text, which may be empty.
        /// </summary>
        public string StateText => Unlocked ? "已获得" : Progress;
    }

    /// <summary>奖励依据 + 当前统计，用于完成页弹窗和"我的星星"统计条</summary>
    public class AwardResult
    {
        /// <summary>
        /// Zero here means the award for today was already given, not that the result was poor.
        /// </summary>
        public int Stars { get; init; }                        // 本次实际获得（0 表示今天已奖过）
        public int Total { get; init; }                        // 总星星
        public int Today { get; init; }                        // 今日累计星星
        /// <summary>
        /// The streak counts today, so a first-ever award gives 1.
        /// </summary>
        public int Streak { get; init; }                       // 连续天数（含今天）
        public System.Collections.Generic.List<StarBadge> NewBadges { get; init; } = new();
        /// <summary>
        /// Lets the popup tell a first award of the day apart from a repeat that earned 0.
        /// </summary>
        public bool IsFirstAwardToday { get; init; }
    }
}
