namespace KidsSafeDesktop.Models;

using System.Text;
using System.Globalization;

/// <summary>
/// 一篇日记。
/// </summary>
public class DiaryEntry
{
    public string Id { get; set; } = Guid.NewGuid().ToString("n");
    public string Date { get; set; } = DateTime.Today.ToString("yyyy-MM-dd");
    public string Time { get; set; } = DateTime.Now.ToString("HH:mm");
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public string MoodId { get; set; } = string.Empty;
    public string UpdatedAt { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>
    /// An empty MoodId yields null without calling the catalog lookup.
    /// </summary>
    public MoodKind? Mood => string.IsNullOrEmpty(MoodId) ? null : CareCatalog.MoodOf(MoodId);

    /// <summary>
    /// Computed on every read from the current Body, so it always reflects edits but costs a full
    /// scan each time.
    /// </summary>
    public int Words => DiaryCatalog.CountWords(Body);

    /// <summary>友好的日期：今年只显示月日，其他年份带上年份，后面跟星期几。</summary>
    public string DateLabel
    {
        get
        {
            // Date is stored as a yyyy-MM-dd string; if it cannot be parsed, the raw text is shown
            // instead of throwing.
            if (!DateTime.TryParse(Date, out var d)) return Date;
            // Indexed by DayOfWeek, where Sunday is 0, so "日" must stay first.
            string[] week = { "日", "一", "二", "三", "四", "五", "六" };
            string wd = week[(int)d.DayOfWeek];
            // For example, an entry dated this year on a Wednesday shows "3 月 5 日 · 周三"; one from
            // an earlier year also gets the year prefix.
            return d.Year == DateTime.Today.Year
                ? $"{d.Month} 月 {d.Day} 日 · 周{wd}"
                : $"{d.Year} 年 {d.Month} 月 {d.Day} 日 · 周{wd}";
        }
    }

    /// <summary>标题优先，没有标题时显示"无题"。</summary>
    public string TitleOrFallback =>
        string.IsNullOrWhiteSpace(Title) ? "无题" : Title.Trim();

    /// <summary>列表里显示的一行摘要：正文合并成一行。</summary>
    public string Preview
    {
        get
        {
            // Null Body is treated as empty; line breaks become spaces so the summary fits on one
            // row.
            string body = (Body ?? string.Empty)
                .Replace("\r", " ").Replace("\n", " ").Trim();
            while (body.Contains("  ")) body = body.Replace("  ", " ");
            return string.IsNullOrWhiteSpace(body) ? "（这篇还没写内容）" : body;
        }
    }
}

/// <summary>
/// Shared helpers for diary text; nothing here stores per-entry state except the prompt cursor.
/// </summary>
public static class DiaryCatalog
{
    /// <summary>正文单篇上限。</summary>
    public const int MaxBodyLength = 20000;

    /// <summary>每日一问：按日期轮换，换一天是一个新问题。孩子也可以完全忽略它。</summary>
    public static readonly string[] Prompts =
    {
        "今天最开心的一件事是……",
        "今天有一点点难过，因为……",
        "如果有人能听我说，我想说……",
        "今天我做到了……（哪怕很小很小）",
        "今天我想谢谢……",
        "如果明天可以重来一次，我想……",
        "今天我最想告诉爸爸妈妈的是……",
        "有件事我一直没说出来……",
        "今天我学到的一个新东西是……",
        "我想成为那种……的人",
        "今天让我生气的是……",
        "给一个月后的自己留一句话："
    };

    /// <summary>
    /// Static and shared across every caller, starting at 0; it is not reset when the day changes.
    /// </summary>
    private static int _promptCursor;

    public static string PromptOfDay()
    {
        // For example, day 1 of 2025 gives seed 2026, and 2026 % 12 = 10, so that day's prompt is
        // the eleventh entry.
        int seed = DateTime.Today.DayOfYear + DateTime.Today.Year;
        return Prompts[Math.Abs(seed) % Prompts.Length];
    }

    public static string NextPrompt()
    {
        // The cursor advances before use, so the first call returns the prompt after today's, and
        // twelve calls cycle back to today's.
        _promptCursor = (_promptCursor + 1) % Prompts.Length;
        int seed = DateTime.Today.DayOfYear + DateTime.Today.Year;
        return Prompts[(Math.Abs(seed) + _promptCursor) % Prompts.Length];
    }

    /// <summary>按"词"计数：中文一个字算一个词，英文按空格分。给孩子一个写了多少的直观感受。</summary>
    public static int CountWords(string? text)
    {
        // Null, empty and whitespace-only text all count as 0.
        if (string.IsNullOrWhiteSpace(text)) return 0;
        int words = 0;
        bool inLatin = false;
        // Runes keep surrogate pairs together, so one emoji counts once rather than twice.
        foreach (Rune rune in text.EnumerateRunes())
        {
            var category = Rune.GetUnicodeCategory(rune);
            // Punctuation, symbols and combining marks act as separators and are never counted, so
            // an emoji variation selector adds nothing.
            bool blank = Rune.IsWhiteSpace(rune) ||
                         category is UnicodeCategory.SpaceSeparator
                              or UnicodeCategory.LineSeparator
                              or UnicodeCategory.ParagraphSeparator
                              or UnicodeCategory.Control
                              or UnicodeCategory.Format
                              or UnicodeCategory.ConnectorPunctuation
                              or UnicodeCategory.DashPunctuation
                              or UnicodeCategory.OpenPunctuation
                              or UnicodeCategory.ClosePunctuation
                              or UnicodeCategory.InitialQuotePunctuation
                              or UnicodeCategory.FinalQuotePunctuation
                              or UnicodeCategory.OtherPunctuation
                              or UnicodeCategory.MathSymbol
                              or UnicodeCategory.CurrencySymbol
                              or UnicodeCategory.ModifierSymbol
                              or UnicodeCategory.OtherSymbol
                              or UnicodeCategory.NonSpacingMark
                              or UnicodeCategory.SpacingCombiningMark
                              or UnicodeCategory.EnclosingMark;

            if (blank)
            {
                inLatin = false;
                continue;
            }

            // Only ASCII counts as Latin; accented letters fall to the per-character branch, so
            // "café" counts as 2.
            if (rune.Value < 128)
            {
                // 拉丁字母 / 数字：一连串算一个词
                if (!inLatin)
                {
                    words++;
                    inLatin = true;
                }
            }
            else
            {
                // 中文、日文、表情等：一个字一个词
                words++;
                // Resetting here makes ASCII text that follows a Chinese character start a new
                // word; for example, "我爱cat123!" counts 3.
                inLatin = false;
            }
        }
        return words;
    }
}
