using System.Text.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 星星中心：游戏、学习打卡、故事、心情、家务得到的星星都记在这里，
/// 算总数 / 今天 / 连续天数 / 勋章。全部以 JSON 形式存在 Preferences 里，只在本机。
/// </summary>
public static class StarCenter
{
    /// <summary>
    /// The whole star store, with totals, counters, days and the latest records, is one JSON value
    /// under this key.
    /// </summary>
    const string Key = "star_center_v1";
    /// <summary>Only the latest records are kept for the history list; totals and counters are kept apart, so trimming loses nothing else.</summary>
    const int MaxRecords = 300;
    /// <summary>Days older than this drop out of the per-day table; a streak longer than that still counts through BestStreak.</summary>
    const int MaxDays = 400;

    static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };
    static readonly object Lock = new();
    static StarStore? _store;

    sealed class StarStore
    {
        public int Total { get; set; }
        public int Perfects { get; set; }
        public int BestStreak { get; set; }
        /// <summary>Stars earned per day, keyed yyyy-MM-dd; a day with any award is an active day.</summary>
        public Dictionary<string, int> Days { get; set; } = new();
        /// <summary>Awards per kind ("game", "learn", …), all time.</summary>
        public Dictionary<string, int> Kinds { get; set; } = new();
        /// <summary>Awards per source id (a game, a subject, a daily bucket …), all time.</summary>
        public Dictionary<string, int> Sources { get; set; } = new();
        /// <summary>Distinct games that ended at least once.</summary>
        public List<string> Games { get; set; } = new();
        /// <summary>Badge id → when it was unlocked; a badge once unlocked stays unlocked.</summary>
        public Dictionary<string, DateTime> Unlocked { get; set; } = new();
        /// <summary>Oldest first.</summary>
        public List<StarRecord> Records { get; set; } = new();
    }

    /// <summary>
    /// A badge rule: the current value and its goal, and the unit shown in the progress text.
    /// </summary>
    sealed record BadgeRule(string Id, string Emoji, string Name, string Description, int Goal, string Unit, Func<StarStore, int> Value);

    static readonly BadgeRule[] Rules =
    {
        new("first_star", "🌟", "第一颗星", "拿到第一颗星星", 1, "颗", s => s.Total),
        new("stars_50", "⭐", "星星收集家", "一共攒到 50 颗星星", 50, "颗", s => s.Total),
        new("stars_200", "🌌", "满天星", "一共攒到 200 颗星星", 200, "颗", s => s.Total),
        new("streak_3", "🔥", "三天不断", "连续 3 天都有收获", 3, "天", s => s.BestStreak),
        new("streak_7", "📅", "一周坚持", "连续 7 天都有收获", 7, "天", s => s.BestStreak),
        new("games_5", "🎮", "游戏探险家", "玩过 5 款不同的游戏", 5, "款", s => s.Games.Count),
        new("perfect_3", "💯", "满分达人", "3 次拿到满分", 3, "次", s => s.Perfects),
        new("learn_10", "📚", "学习小达人", "学习打卡 10 次", 10, "次", s => CountIn(s.Kinds, "learn")),
        new("story_5", "🌙", "故事迷", "听完或编完 5 个故事", 5, "个", s => CountIn(s.Kinds, "story")),
        new("care_7", "💗", "心情小主人", "记录 7 天心情", 7, "天", s => CountIn(s.Kinds, "care")),
        new("chore_5", "🧹", "家务小英雄", "完成 5 次家务", 5, "次", s => CountIn(s.Kinds, "chore")),
    };

    static StarStore Load()
    {
        try
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(Key, string.Empty);
            if (!string.IsNullOrWhiteSpace(json))
            {
                var loaded = JsonSerializer.Deserialize<StarStore>(json, Opts);
                if (loaded != null) return loaded;
            }
        }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[StarCenter.Load] {ex}"); }
        return new StarStore();
    }

    static void Save(StarStore s)
    {
        try { Microsoft.Maui.Storage.Preferences.Set(Key, JsonSerializer.Serialize(s, Opts)); }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[StarCenter.Save] {ex}"); }
    }

    /// <summary>Loaded once; every change goes to this instance and is saved at once.</summary>
    static StarStore Store
    {
        get
        {
            lock (Lock) return _store ??= Load();
        }
    }

    static string DayKey(DateTime d) => d.ToString("yyyy-MM-dd");

    static int CountIn(Dictionary<string, int> map, string key) =>
        key != null && map.TryGetValue(key, out var n) ? n : 0;

    public static int Total { get { lock (Lock) return Store.Total; } }

    public static int Today { get { lock (Lock) return CountIn(Store.Days, DayKey(DateTime.Today)); } }

    /// <summary>
    /// Consecutive active days up to today. A day not yet active today does not break it, so
    /// awards on the 3rd and 4th, read on the 5th, give 2.
    /// </summary>
    public static int Streak { get { lock (Lock) return StreakOf(Store); } }

    static int StreakOf(StarStore s)
    {
        var d = DateTime.Today;
        if (!s.Days.ContainsKey(DayKey(d))) d = d.AddDays(-1);
        var n = 0;
        while (s.Days.ContainsKey(DayKey(d))) { n++; d = d.AddDays(-1); }
        return n;
    }

    public static int DistinctGamesPlayed { get { lock (Lock) return Store.Games.Count; } }

    /// <summary>
    /// Records one award and returns the new totals together with any badge it unlocked. Stars
    /// below zero count as zero. Callers decide how often something may be awarded.
    /// </summary>
    public static AwardResult Award(string kind, string sourceId, string title, string emoji, int stars, string note, bool perfect)
    {
        lock (Lock)
        {
            var s = Store;
            kind ??= string.Empty;
            sourceId ??= string.Empty;
            stars = Math.Max(0, stars);
            var now = DateTime.Now;
            var today = DayKey(now.Date);

            var firstToday = !s.Days.ContainsKey(today);
            s.Days[today] = CountIn(s.Days, today) + stars;
            s.Total += stars;
            s.Kinds[kind] = CountIn(s.Kinds, kind) + 1;
            s.Sources[sourceId] = CountIn(s.Sources, sourceId) + 1;
            if (perfect) s.Perfects++;
            if (kind == "game" && sourceId.Length > 0 && !s.Games.Contains(sourceId)) s.Games.Add(sourceId);

            s.Records.Add(new StarRecord
            {
                Time = now,
                Kind = kind,
                SourceId = sourceId,
                Title = title ?? string.Empty,
                Emoji = string.IsNullOrEmpty(emoji) ? "⭐" : emoji,
                Stars = stars,
                Note = note ?? string.Empty,
            });
            if (s.Records.Count > MaxRecords) s.Records.RemoveRange(0, s.Records.Count - MaxRecords);

            // Old days are trimmed only after the streak is taken, so a long streak is measured in full.
            var streak = StreakOf(s);
            s.BestStreak = Math.Max(s.BestStreak, streak);
            if (s.Days.Count > MaxDays)
            {
                var cutoff = DayKey(DateTime.Today.AddDays(-MaxDays));
                foreach (var day in s.Days.Keys.Where(k => string.CompareOrdinal(k, cutoff) < 0).ToList())
                    s.Days.Remove(day);
            }

            var newBadges = new List<StarBadge>();
            foreach (var rule in Rules)
            {
                if (s.Unlocked.ContainsKey(rule.Id) || rule.Value(s) < rule.Goal) continue;
                s.Unlocked[rule.Id] = now;
                newBadges.Add(ToBadge(rule, s));
            }

            Save(s);
            return new AwardResult
            {
                Stars = stars,
                Total = s.Total,
                Today = s.Days[today],
                Streak = streak,
                NewBadges = newBadges,
                IsFirstAwardToday = firstToday,
            };
        }
    }

    /// <summary>How many awards carried this source id, all time (a subject's check-ins, a day's story bucket …).</summary>
    public static int CountOf(string sourceId)
    {
        lock (Lock) return CountIn(Store.Sources, sourceId);
    }

    /// <summary>The latest n records, newest first.</summary>
    public static List<StarRecord> Recent(int n)
    {
        lock (Lock)
        {
            var records = Store.Records;
            return records.Skip(Math.Max(0, records.Count - Math.Max(0, n))).Reverse().ToList();
        }
    }

    /// <summary>Every badge in a fixed order, unlocked or not, with its progress.</summary>
    public static List<StarBadge> Badges()
    {
        lock (Lock)
        {
            var s = Store;
            return Rules.Select(r => ToBadge(r, s)).ToList();
        }
    }

    static StarBadge ToBadge(BadgeRule rule, StarStore s)
    {
        var unlocked = s.Unlocked.TryGetValue(rule.Id, out var at);
        return new StarBadge
        {
            Id = rule.Id,
            Emoji = rule.Emoji,
            Name = rule.Name,
            Description = rule.Description,
            Unlocked = unlocked,
            UnlockedAt = unlocked ? at : null,
            // e.g. "12/50 颗"; the value is capped at the goal.
            Progress = $"{Math.Min(rule.Value(s), rule.Goal)}/{rule.Goal} {rule.Unit}",
        };
    }

    /// <summary>Unknown kinds read as the general "星星".</summary>
    public static string KindName(string kind) => kind switch
    {
        "game" => "小游戏",
        "learn" => "学习打卡",
        "story" => "故事",
        "care" => "心情",
        "chore" => "家务",
        "poem" => "古诗",
        "safety" => "安全知识",
        _ => "星星",
    };

    /// <summary>Clears totals, badges and records on this device.</summary>
    public static void Reset()
    {
        lock (Lock)
        {
            _store = new StarStore();
            try { Microsoft.Maui.Storage.Preferences.Remove(Key); }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[StarCenter.Reset] {ex}"); }
        }
    }

    /// <summary>
    /// Share of right answers → 1–5 stars: 95% and up 5, 80% 4, 60% 3, 40% 2, below that 1.
    /// </summary>
    public static int StarsFromRatio(double ratio) => ratio switch
    {
        >= 0.95 => 5,
        >= 0.8 => 4,
        >= 0.6 => 3,
        >= 0.4 => 2,
        _ => 1,
    };
}
