using System.Text.Json;
using KidsSafeDesktop.Models;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.Services;

/// <summary>
///   本地日记存储（v0.2.12）。
///   · 数据落应用私有目录 <c>diary_v1.json</c>，先写临时文件再替换
///   · 最多保留 2000 条，正文最长 20000 字符
/// </summary>
public static class DiaryStore
{
    private const int MaxEntries = 2000;
    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    private static string FilePath =>
        Path.Combine(FileSystem.AppDataDirectory, "diary_v1.json");

    /// <summary>按 Date+Time 倒序（新在前）。</summary>
    public static List<DiaryEntry> All()
    {
        var list = LoadRaw();
        // Dates and times are assumed to be fixed-width zero-padded text, so ordinal comparison of
        // Date+Time gives chronological order.
        list.Sort((a, b) => string.CompareOrdinal(
            (b.Date ?? string.Empty) + (b.Time ?? string.Empty),
            (a.Date ?? string.Empty) + (a.Time ?? string.Empty)));
        return list;
    }

    public static DiaryEntry? Get(string id) => LoadRaw().FirstOrDefault(e => e.Id == id);

    public static bool HasAny => LoadRaw().Count > 0;

    public static int Count => LoadRaw().Count;

    public static int ThisMonthCount()
    {
        var prefix = DateTime.Today.ToString("yyyy-MM");
        return LoadRaw().Count(e => (e.Date ?? string.Empty).StartsWith(prefix, StringComparison.Ordinal));
    }

    public static int TotalWords() => LoadRaw().Sum(e => e.Words);

    public static int Streak()
    {
        // Only entries with a full 10-character date are counted for the streak.
        var dates = LoadRaw().Select(e => e.Date ?? string.Empty).Where(d => d.Length == 10).ToHashSet();
        if (dates.Count == 0) return 0;
        var d = DateTime.Today;
        // A streak still counts if today is not written yet but yesterday is; e.g. entries on the
        // 3rd and 4th, checked on the 5th, give 2.
        if (!dates.Contains(d.ToString("yyyy-MM-dd"))) d = d.AddDays(-1);
        var n = 0;
        while (dates.Contains(d.ToString("yyyy-MM-dd"))) { n++; d = d.AddDays(-1); }
        return n;
    }

    public static bool WrittenToday() => LoadRaw().Any(e => e.Date == DateTime.Today.ToString("yyyy-MM-dd"));

    public static List<DiaryEntry> Search(string? keyword)
    {
        var list = All();
        if (string.IsNullOrWhiteSpace(keyword)) return list;
        var k = keyword.Trim();
        return list
            .Where(e => (e.Title ?? string.Empty).Contains(k, StringComparison.OrdinalIgnoreCase)
                       || (e.Body ?? string.Empty).Contains(k, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>插入或覆盖（按 Id）；超 2000 条丢最旧。</summary>
    public static bool Save(DiaryEntry entry)
    {
        if (entry == null) return false;
        var list = LoadRaw();
        // A missing Id gets a new 32-hex-character GUID, so the entry is always inserted and never
        // overwrites another.
        if (string.IsNullOrWhiteSpace(entry.Id))
            entry.Id = Guid.NewGuid().ToString("n");
        if (!string.IsNullOrEmpty(entry.Body) && entry.Body.Length > DiaryCatalog.MaxBodyLength)
            entry.Body = entry.Body[..DiaryCatalog.MaxBodyLength];
        // UpdatedAt uses local time, while Date and Time come from the caller.
        entry.UpdatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        var idx = list.FindIndex(e => e.Id == entry.Id);
        if (idx >= 0) list[idx] = entry;
        else list.Add(entry);
        // The list is re-sorted oldest first so RemoveRange drops the oldest; the entry just saved
        // can itself be dropped if it is dated oldest.
        if (list.Count > MaxEntries)
        {
            list.Sort((a, b) => string.CompareOrdinal(a.Date + a.Time, b.Date + b.Time));
            list.RemoveRange(0, list.Count - MaxEntries);
        }
        return Persist(list);
    }

    public static void Delete(string id)
    {
        var list = LoadRaw();
        // The file is rewritten only when something was actually removed.
        if (list.RemoveAll(e => e.Id == id) > 0) Persist(list);
    }

    public static void ClearAll()
    {
        try { if (File.Exists(FilePath)) File.Delete(FilePath); }
        catch { }
    }

    private static List<DiaryEntry> LoadRaw()
    {
        try
        {
            if (!File.Exists(FilePath)) return new List<DiaryEntry>();
            var json = File.ReadAllText(FilePath);
            if (string.IsNullOrWhiteSpace(json)) return new List<DiaryEntry>();
            return JsonSerializer.Deserialize<List<DiaryEntry>>(json, Opts) ?? new List<DiaryEntry>();
        }
        catch { return new List<DiaryEntry>(); }
    }

    private static bool Persist(List<DiaryEntry> list)
    {
        try
        {
            var dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var tmp = FilePath + ".tmp";
            // Writing to a temp file and then replacing the target means a crash mid-write leaves
            // the old file intact.
            File.WriteAllText(tmp, JsonSerializer.Serialize(list, Opts));
            File.Move(tmp, FilePath, true);
            return true;
        }
        catch { return false; }
    }
}
