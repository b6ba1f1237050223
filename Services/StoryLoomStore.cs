using KidsSafeDesktop.Models;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace KidsSafeDesktop.Services;

/// <summary>
/// Static store for growth scores, saved stories and the timeline, each cached in memory and
/// persisted as JSON in Preferences. Mutations take Gate; the lazy getters do not.
/// </summary>
public static class StoryLoomStore
{
    // 成长、绘本库、小宇宙 都存在本机。
    private const string KeyGrowth  = "loom_growth";
    private const string KeyLibrary = "loom_library";
    private const string KeyRecords = "loom_world";

    /// <summary>
    /// Library keeps the newest 30, the timeline stores 100 but RecentRecords shows the last 30,
    /// and growth history keeps 80 snapshots.
    /// </summary>
    private const int LibraryLimit  = 30;
    private const int RecordLimit   = 100;
    private const int RecordShowLimit = 30;
    private const int HistoryLimit  = 80;

    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = false };
    private static readonly Random Rng = new();
    private static readonly object Gate = new();

    private static GrowthState? _growth;
    private static List<LoomSavedStory>? _library;
    private static List<LoomRecord>? _records;

    private static GrowthState Growth
    {
        get
        {
            // Lazily built on first read. Missing dimensions are seeded at 5 and stored values are
            // clamped to 0..10, so a stored 14 reads back as 10.
            if (_growth is not null) return _growth;
            _growth = ReadJson<GrowthState>(KeyGrowth) ?? new GrowthState();
            foreach (var d in StoryLoomCatalog.Dimensions)
                _growth.Talents.TryAdd(d.Key, 5);
            foreach (var key in _growth.Talents.Keys.ToList())
                _growth.Talents[key] = Math.Clamp(_growth.Talents[key], 0, 10);
            return _growth;
        }
    }

    /// <summary>
    /// 启动时统一加载 Preferences —— 这样打开本页时不用再做 IO。
    /// </summary>
    public static void Load()
    {
        lock (Gate)
        {
            // Clearing the cache forces the getter to rerun, so dimensions added to the catalog
            // since the last save get their default of 5.
            _growth  = null;      // 强制重算维度（以防 catalog 有新增）
            _library = ReadJson<List<LoomSavedStory>>(KeyLibrary);
            _records = ReadJson<List<LoomRecord>>(KeyRecords);
            // The discard only evaluates the getter for its seeding side effect.
            _ = Growth;           // 触发补齐维度
        }
    }

    // ─── 成长值 ──────────────────────────────

    public static int StoryCount    => Library.Count;
    public static int Sessions      => Growth.Sessions;
    public static int RecordCount   => Records.Count;
    public static int KeywordCount  => Growth.Keywords;

    /// <summary>
    /// An unknown dimension reads as the default 5 rather than throwing.
    /// </summary>
    public static int ValueOf(string dim)
    {
        if (!Growth.Talents.TryGetValue(dim, out var v)) return 5;
        return v;
    }

    /// <summary>
    /// History[^1] is the snapshot taken after the latest Bump, so the previous value comes from
    /// [^2]. With fewer than two snapshots this returns the current value, making DeltaOf 0.
    /// </summary>
    public static int PreviousValueOf(string dim)
    {
        var hist = Growth.History;
        if (hist.Count < 2) return ValueOf(dim);
        if (!hist[^2].TryGetValue(dim, out var v)) return 5;
        return v;
    }

    public static int DeltaOf(string dim) => ValueOf(dim) - PreviousValueOf(dim);

    /// <summary>
    /// Strict greater-than means ties keep the earlier catalog dimension. Returns null only when
    /// the catalog has no dimensions.
    /// </summary>
    public static LoomDimension? StrongestDimension()
    {
        LoomDimension? best = null; int bestV = -1;
        foreach (var d in StoryLoomCatalog.Dimensions)
        {
            var v = ValueOf(d.Key);
            if (v > bestV) { bestV = v; best = d; }
        }
        return best;
    }

    /// <summary>
    /// Each session raises imagination, vocab and expression by 1. Narrative and emotion rise with
    /// 40% odds and focus with 25%, all capped at 10. A copy of Talents is then appended to
    /// History.
    /// </summary>
    public static void Bump(LoomStory story)
    {
        lock (Gate)
        {
            var g = Growth;
            g.Sessions++;

            void Inc(string key, int delta)
            {
                var cur = g.Talents.TryGetValue(key, out var v) ? v : 5;
                g.Talents[key] = Math.Clamp(Math.Min(10, cur + delta), 0, 10);
            }

            Inc("imagination", 1);
            Inc("vocab", 1);
            Inc("expression", 1);

            if (Rng.NextDouble() > 0.6) Inc("narrative", 1);
            if (Rng.NextDouble() > 0.6) Inc("emotion",   1);
            if (Rng.NextDouble() > 0.75) Inc("focus",    1);

            g.History.Add(new Dictionary<string, int>(g.Talents));
            // Trims the oldest snapshots. With 81 entries, one is removed from the front.
            if (g.History.Count > HistoryLimit) g.History.RemoveRange(0, g.History.Count - HistoryLimit);

            // Negative keyword counts are ignored so the total never decreases.
            g.Keywords += Math.Max(0, story.KeywordCount);
            SaveGrowth();
        }
    }

    private static void SaveGrowth()
    {
        // Persistence failures are swallowed, so in-memory state can run ahead of what is stored.
        try { Preferences.Set(KeyGrowth, JsonSerializer.Serialize(Growth, JsonOpts)); } catch { }
    }

    // ─── 绘本库 ──────────────────────────────

    public static List<LoomSavedStory> Library
    {
        get
        {
            if (_library is not null) return _library;
            _library = ReadJson<List<LoomSavedStory>>(KeyLibrary) ?? new List<LoomSavedStory>();
            // Untitled entries are dropped and the list is capped on load, so stored data over the
            // limit is trimmed on first read.
            _library = _library.Where(s => !string.IsNullOrWhiteSpace(s.Title)).Take(LibraryLimit).ToList();
            return _library;
        }
    }

    public static bool AddStory(LoomStory story)
    {
        lock (Gate)
        {
            var text = story.FullText;
            // Duplicates are matched on both title and full text. Returns false without saving
            // when a duplicate exists.
            if (Library.Any(s => s.Title == story.Title && s.Text == text)) return false;

            var now = DateTime.Now;
            // Newest first, so the overflow trim below removes from the tail, the oldest entries.
            Library.Insert(0, new LoomSavedStory
            {
                Title    = story.Title,
                Mood     = story.Mood,
                Text     = text,
                TimeText = now.ToString("M月d日 HH:mm"),
                CreatedAt = now,
            });
            if (Library.Count > LibraryLimit) Library.RemoveRange(LibraryLimit, Library.Count - LibraryLimit);
            SaveLibrary();
            return true;
        }
    }

    public static void RemoveStory(LoomSavedStory story)
    {
        // Removal is by reference, so the argument must be an instance taken from Library.
        lock (Gate) { Library.Remove(story); SaveLibrary(); }
    }

    private static void SaveLibrary()
    {
        try { Preferences.Set(KeyLibrary, JsonSerializer.Serialize(Library, JsonOpts)); } catch { }
    }

    // ─── 时间线 ──────────────────────────────

    public static List<LoomRecord> Records
    {
        get
        {
            if (_records is not null) return _records;
            _records = ReadJson<List<LoomRecord>>(KeyRecords) ?? new List<LoomRecord>();
            return _records;
        }
    }

    /// <summary>
    /// Records is stored oldest first, so the last 30 are reversed to show newest first.
    /// </summary>
    public static List<LoomRecord> RecentRecords() => Records.TakeLast(RecordShowLimit).Reverse().ToList();

    public static void PushRecord(string agentKey, string text)
    {
        lock (Gate)
        {
            var agent = StoryLoomCatalog.Agents.FirstOrDefault(a => a.Key == agentKey);
            var r = new LoomRecord
            {
                TimeText = DateTime.Now.ToString("HH:mm"),
                Who      = agentKey == "child" ? "我" : agent?.Name ?? "小伙伴",
                Text     = text,
                Accent   = agentKey == "child" ? "#8AB4FF" : agent?.Accent ?? "#7B6BFF",
                At       = DateTime.Now,
            };
            Records.Add(r);
            if (Records.Count > RecordLimit) Records.RemoveRange(0, Records.Count - RecordLimit);
            try { Preferences.Set(KeyRecords, JsonSerializer.Serialize(Records, JsonOpts)); } catch { }
        }
    }

    /// <summary>清空成长记录。</summary>
    public static void ClearGrowth()
    {
        lock (Gate)
        {
            // Resets every catalog dimension to 5, zeroes the counters and history, and also wipes
            // the timeline.
            _growth  = new GrowthState();
            foreach (var d in StoryLoomCatalog.Dimensions) _growth.Talents[d.Key] = 5;
            SaveGrowth();
            _records = new List<LoomRecord>();
            try { Preferences.Remove(KeyRecords); } catch { }
        }
    }

    public static void ClearLibrary()
    {
        lock (Gate)
        {
            _library = new List<LoomSavedStory>();
            try { Preferences.Remove(KeyLibrary); } catch { }
        }
    }

    // ─── IO helpers ──────────────────────────

    private static T? ReadJson<T>(string key) where T : class
    {
        try
        {
            // Missing, blank or unparsable data all yield null, which callers replace with empty
            // defaults.
            var raw = Preferences.Get(key, "");
            return string.IsNullOrWhiteSpace(raw) ? null : JsonSerializer.Deserialize<T>(raw, JsonOpts);
        }
        catch { return null; }
    }

    private sealed class GrowthState
    {
        public int Sessions { get; set; }
        public int Keywords { get; set; }
        public Dictionary<string, int> Talents { get; set; } = new();
        public List<Dictionary<string, int>> History { get; set; } = new();
    }
}
