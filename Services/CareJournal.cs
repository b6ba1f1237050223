using System.Text.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>「关心」后端：每天的心情 / 最近几天 / 给家长的小纸条。</summary>
public static class CareJournal
{
    /// <summary>
    /// Storage keys for the mood list and the parent letters, each held as one JSON string in MAUI
    /// Preferences.
    /// </summary>
    private const string KeyEntries = "care_journal_v1";
    private const string KeyLetters = "care_letters_v1";

    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    /// <summary>
    /// The yyyy-MM-dd form sorts and compares correctly as plain text, which the ordinal
    /// comparisons and equality checks below depend on.
    /// </summary>
    public static string Today => DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>
    /// Missing, blank or unreadable data all come back as an empty list, so callers never see an
    /// exception or null.
    /// </summary>
    public static List<MoodEntry> All()
    {
        try
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(KeyEntries, string.Empty);
            if (string.IsNullOrWhiteSpace(json)) return new List<MoodEntry>();
            return JsonSerializer.Deserialize<List<MoodEntry>>(json, Opts) ?? new List<MoodEntry>();
        }
        catch { return new List<MoodEntry>(); }
    }

    public static MoodEntry? TodayEntry() => All().FirstOrDefault(e => e.Date == Today);

    /// <summary>保存今天的心情，返回 (是否第一次选的, 奖励)。</summary>
    public static (bool firstToday, AwardResult award) SaveMood(string moodId, string note)
    {
        var list = All();
        // Checked before today's entry is removed, so a second save on the same day returns false
        // and earns no star.
        var firstToday = list.All(e => e.Date != Today);
        // At most one entry per day, and a later save replaces the earlier one.
        list.RemoveAll(e => e.Date == Today);
        list.Add(new MoodEntry { Date = Today, MoodId = moodId, Note = note ?? string.Empty, Time = DateTime.Now.ToString("HH:mm") });

        // 只保留 180 天，避免存储无限增长
        var cutoff = DateTime.Today.AddDays(-180).ToString("yyyy-MM-dd");
        // Ordinal string comparison works because of the zero-padded date format. If today is
        // 2024-07-01, the cutoff is 2024-01-03 and older entries are dropped.
        list = list.Where(e => string.CompareOrdinal(e.Date, cutoff) >= 0).ToList();
        // Kept sorted oldest to newest.
        list.Sort((a, b) => string.CompareOrdinal(a.Date, b.Date));

        try { Microsoft.Maui.Storage.Preferences.Set(KeyEntries, JsonSerializer.Serialize(list, Opts)); }
        catch { }

        // A repeat save reports zero stars together with the current totals, so the UI can show
        // them either way.
        AwardResult award = firstToday
            ? StarCenter.Award("care", "mood", "记录今天的心情", "💗", 1, CareCatalog.MoodOf(moodId).Label, false)
            : new AwardResult { Stars = 0, Total = StarCenter.Total, Today = StarCenter.Today, Streak = StarCenter.Streak };
        return (firstToday, award);
    }

    /// <summary>返回最近 N 天的记录（从最早到最新）。</summary>
    public static List<(DateTime Date, MoodEntry? Entry)> Recent(int days)
    {
        var list = All();
        var result = new List<(DateTime, MoodEntry?)>();
        // Walks from the oldest day to today. days = 3 gives today-2, today-1, today. Zero or a
        // negative value gives an empty list, and a missing day has a null entry.
        for (int i = days - 1; i >= 0; i--)
        {
            var d = DateTime.Today.AddDays(-i);
            var key = d.ToString("yyyy-MM-dd");
            result.Add((d, list.FirstOrDefault(e => e.Date == key)));
        }
        return result;
    }

    /// <summary>从今天往前连续有记录的天数。</summary>
    public static int Streak()
    {
        var set = All().Select(e => e.Date).ToHashSet();
        if (set.Count == 0) return 0;
        var d = DateTime.Today;
        // Skipping to yesterday means the streak is not broken before the child has recorded
        // today.
        if (!set.Contains(d.ToString("yyyy-MM-dd"))) d = d.AddDays(-1); // 今天还没记，就从昨天算
        var n = 0;
        while (set.Contains(d.ToString("yyyy-MM-dd"))) { n++; d = d.AddDays(-1); }
        return n;
    }

    public static int CountOf(string moodId) => All().Count(e => e.MoodId == moodId);

    // ---------------- 给家长的小纸条 ----------------

    public static List<ParentLetter> Letters()
    {
        try
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(KeyLetters, string.Empty);
            if (string.IsNullOrWhiteSpace(json)) return new List<ParentLetter>();
            var list = JsonSerializer.Deserialize<List<ParentLetter>>(json, Opts) ?? new List<ParentLetter>();
            // Stored oldest first and returned newest first. Callers that write back must reverse
            // again.
            list.Reverse(); // 最新的在前面
            return list;
        }
        catch { return new List<ParentLetter>(); }
    }

    public static void AddLetter(string text)
    {
        // Blank text is ignored, and the stored text is trimmed.
        if (string.IsNullOrWhiteSpace(text)) return;
        var list = Letters();       // 倒序
        list.Reverse();             // 回到正序（老 → 新）
        list.Add(new ParentLetter { Date = Today, Time = DateTime.Now.ToString("HH:mm"), Text = text.Trim() });
        // Keeps only the newest 100 letters by removing from the oldest end.
        if (list.Count > 100) list.RemoveRange(0, list.Count - 100);
        try { Microsoft.Maui.Storage.Preferences.Set(KeyLetters, JsonSerializer.Serialize(list, Opts)); }
        catch { }
    }

    /// <summary>
    /// The index counts from the newest letter, matching the order Letters() returns. Out-of-range
    /// values do nothing.
    /// </summary>
    public static void DeleteLetter(int indexFromTop)
    {
        var top = Letters(); // 最新在前
        if (indexFromTop < 0 || indexFromTop >= top.Count) return;
        top.RemoveAt(indexFromTop);
        top.Reverse(); // 回到正序
        try { Microsoft.Maui.Storage.Preferences.Set(KeyLetters, JsonSerializer.Serialize(top, Opts)); }
        catch { }
    }
}
