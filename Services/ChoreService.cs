using System.Text.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 家务打卡服务：任务 / 记录 / 奖励 / 积分 全部以 JSON 形式存在 Preferences 里。
/// </summary>
public static class ChoreService
{
    /// <summary>
    /// The whole chore store, with tasks, records, rewards, points and bonus dates, is one JSON
    /// value under this key.
    /// </summary>
    const string Key = "chore_store_v1";
    static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };
    static readonly object Lock = new();

    static ChoreStore? _store;

    static ChoreStore Load()
    {
        try
        {
            var json = Microsoft.Maui.Storage.Preferences.Get(Key, string.Empty);
            if (!string.IsNullOrWhiteSpace(json))
            {
                var loaded = JsonSerializer.Deserialize<ChoreStore>(json, Opts);
                // A stored store is kept as is, even when it has no tasks, so its records and
                // points survive the next load.
                if (loaded != null) return loaded;
            }
        }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[ChoreService.Load] {ex}"); }

        var fresh = new ChoreStore
        {
            Tasks = DefaultTasks(),
            Rewards = DefaultRewards(),
        };
        // This write is not wrapped in try, unlike Save.
        Microsoft.Maui.Storage.Preferences.Set(Key, JsonSerializer.Serialize(fresh, Opts));
        return fresh;
    }

    /// <summary>
    /// The store is loaded once, with double-checked locking. After that every change goes to this
    /// shared instance, and Save must be called to persist it.
    /// </summary>
    public static ChoreStore Store
    {
        get
        {
            if (_store != null) return _store;
            lock (Lock)
            {
                if (_store == null) _store = Load();
            }
            return _store;
        }
    }

    public static void Save()
    {
        try { Microsoft.Maui.Storage.Preferences.Set(Key, JsonSerializer.Serialize(Store, Opts)); }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[ChoreService.Save] {ex}"); }
    }

    // ---------- 默认种子 ----------
    static List<ChoreTask> DefaultTasks() => new()
    {
        new() { Id = "t1",  Emoji = "🧹", Name = "扫地",         Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t2",  Emoji = "🧽", Name = "擦桌子",       Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t3",  Emoji = "🧸", Name = "整理玩具",     Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t4",  Emoji = "🍽️", Name = "洗碗",         Points = 10, Difficulty = ChoreDifficulty.Medium },
        new() { Id = "t5",  Emoji = "🗑️", Name = "倒垃圾",       Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t6",  Emoji = "👕", Name = "叠衣服",       Points = 10, Difficulty = ChoreDifficulty.Medium },
        new() { Id = "t7",  Emoji = "🌸", Name = "浇花",         Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t8",  Emoji = "🐾", Name = "喂宠物",       Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t9",  Emoji = "📚", Name = "整理书包",     Points = 10, Difficulty = ChoreDifficulty.Medium },
        new() { Id = "t10", Emoji = "🛏️", Name = "铺床",         Points = 5,  Difficulty = ChoreDifficulty.Easy },
        new() { Id = "t11", Emoji = "🥬", Name = "洗菜",         Points = 10, Difficulty = ChoreDifficulty.Medium },
        new() { Id = "t12", Emoji = "🧦", Name = "洗自己的袜子", Points = 8,  Difficulty = ChoreDifficulty.Medium },
    };

    static List<ChoreReward> DefaultRewards() => new()
    {
        new() { Id = "r1", Emoji = "📺", Name = "看 30 分钟动画片",   Points = 20, Description = "选一部喜欢的动画片" },
        new() { Id = "r2", Emoji = "🍦", Name = "吃冰淇淋",           Points = 30, Description = "选一个口味" },
        new() { Id = "r3", Emoji = "🌳", Name = "去公园玩",           Points = 40, Description = "户外玩耍时间" },
        new() { Id = "r4", Emoji = "🧸", Name = "选一个小玩具",       Points = 50, Description = "去商店挑选" },
        new() { Id = "r5", Emoji = "🎮", Name = "玩 1 小时游戏",      Points = 60, Description = "电子游戏时间" },
        new() { Id = "r6", Emoji = "🌙", Name = "周末晚睡 30 分钟",   Points = 25, Description = "额外熬夜时间" },
        new() { Id = "r7", Emoji = "👫", Name = "朋友来家里玩",       Points = 80, Description = "邀请好朋友来做客" },
        new() { Id = "r8", Emoji = "🍽️", Name = "选一家餐厅吃饭",     Points = 100, Description = "全家外出就餐" },
    };

    public static string Today => DateTime.Today.ToString("yyyy-MM-dd");

    public static List<ChoreRecord> TodayRecords() =>
        Store.Records.Where(r => r.Date == Today).ToList();

    public static ChoreRecord? TodayRecordOf(string taskId) =>
        Store.Records.FirstOrDefault(r => r.Date == Today && r.TaskId == taskId);

    /// <summary>
    /// If a task has more than one record today, the last one wins.
    /// </summary>
    public static Dictionary<string, ChoreRecord> TodayMap() =>
        TodayRecords().GroupBy(r => r.TaskId).ToDictionary(g => g.Key, g => g.Last());

    /// <summary>记一个家务（待确认）。已存在的今日记录会被替换。</summary>
    public static bool Complete(string taskId)
    {
        var task = Store.Tasks.FirstOrDefault(t => t.Id == taskId);
        if (task == null) return false;

        // Replacing today's record sets a confirmed or rejected chore back to pending. Points
        // already credited stay credited.
        var existing = Store.Records.FirstOrDefault(r => r.Date == Today && r.TaskId == taskId);
        if (existing != null) Store.Records.Remove(existing);

        Store.Records.Add(new ChoreRecord
        {
            Id = NewId(),
            TaskId = task.Id,
            TaskName = task.Name,
            TaskEmoji = task.Emoji,
            Points = task.Points,
            Difficulty = task.Difficulty,
            Date = Today,
            Time = DateTime.Now.ToString("HH:mm"),
            Status = ChoreStatus.Pending,
        });
        Save();
        return true;
    }

    /// <summary>家长确认：待确认 → 已确认，积分入账，额外触发奖励。</summary>
    public static int Confirm(string taskId)
    {
        var rec = Store.Records.FirstOrDefault(r => r.Date == Today && r.TaskId == taskId);
        // Returns 0 and changes nothing if there is no record today or it is already confirmed, so
        // points can't be credited twice.
        if (rec == null || rec.Status == ChoreStatus.Confirmed) return 0;
        rec.Status = ChoreStatus.Confirmed;
        rec.RejectReason = string.Empty;
        Store.Points.Current += rec.Points;
        Store.Points.Total += rec.Points;

        var extra = 0;
        // 全部家务做完 +10 分（每天只加一次）
        var todayAll = TodayRecords().Count(r => r.Status == ChoreStatus.Confirmed);
        // Every task confirmed today earns 10 extra points. LastBonusDate limits this to once a
        // day.
        if (todayAll >= Store.Tasks.Count && Store.Tasks.Count > 0 && Store.LastBonusDate != Today)
        {
            Store.LastBonusDate = Today;
            Store.Points.Current += 10;
            Store.Points.Total += 10;
            extra += 10;
        }

        // 连续打卡 7 天及以上 +20 分（每天最多一次）
        if (Store.LastWeekBonusDate != Today && StreakDays() >= 7)
        {
            Store.LastWeekBonusDate = Today;
            Store.Points.Current += 20;
            Store.Points.Total += 20;
            extra += 20;
        }

        Save();
        // The star award happens after Save and is separate from chore points. Its result is
        // ignored.
        StarCenter.Award("chore", rec.TaskId, rec.TaskName, rec.TaskEmoji, 2, "完成家务", false);
        // Returns only the bonus points, not the task's own points.
        return extra; // 返回额外奖励分，方便 UI 提示
    }

    public static void Reject(string taskId, string reason)
    {
        var rec = Store.Records.FirstOrDefault(r => r.Date == Today && r.TaskId == taskId);
        if (rec == null) return;
        rec.Status = ChoreStatus.Rejected;
        // A blank reason is replaced by a default message, so the child always sees some text.
        rec.RejectReason = string.IsNullOrWhiteSpace(reason) ? "这次还有一点没做好" : reason.Trim();
        Save();
    }

    public static int StreakDays()
    {
        var days = Store.Records.Where(r => r.Status == ChoreStatus.Confirmed)
                                .Select(r => r.Day).Distinct().OrderByDescending(d => d).ToList();
        if (days.Count == 0) return 0;
        var streak = 0;
        var cursor = DateTime.Today;
        // 允许跳过今天还没做的日期
        if (days[0] != cursor) cursor = cursor.AddDays(-1);
        while (days.Contains(cursor)) { streak++; cursor = cursor.AddDays(-1); }
        return streak;
    }

    // ---------- 兑换 ----------
    /// <summary>兑换奖励。返回 (成功?, 提示文本)。</summary>
    public static (bool success, string message) Redeem(string rewardId)
    {
        var reward = Store.Rewards.FirstOrDefault(r => r.Id == rewardId);
        if (reward == null) return (false, "奖励不存在");
        // A failed redeem leaves the points unchanged. A successful one moves the cost from
        // Current to Exchanged, and Total is unchanged.
        if (Store.Points.Current < reward.Points)
            return (false, $"还差 {reward.Points - Store.Points.Current} 分才能兑换哦");

        Store.Points.Current -= reward.Points;
        Store.Points.Exchanged += reward.Points;
        Store.Redemptions.Add(new ChoreRedemption
        {
            Id = NewId(),
            RewardId = reward.Id,
            RewardName = reward.Name,
            RewardEmoji = reward.Emoji,
            Points = reward.Points,
            Date = Today,
            Time = DateTime.Now.ToString("HH:mm"),
        });
        Save();
        return (true, $"兑换成功：{reward.Name}");
    }

    // ---------- 任务管理（家长模式） ----------
    public static void SaveTask(ChoreTask task)
    {
        // An id that is not found, including an empty one, is treated as new. It gets a fresh id
        // and is marked Custom.
        var idx = Store.Tasks.FindIndex(t => t.Id == task.Id);
        if (idx >= 0) Store.Tasks[idx] = task;
        else
        {
            task.Id = NewId();
            task.Custom = true;
            Store.Tasks.Add(task);
        }
        Save();
    }

    public static void DeleteTask(string id)
    {
        // Records of a deleted task stay in the store, but it no longer counts toward the all-done
        // bonus.
        Store.Tasks.RemoveAll(t => t.Id == id);
        Save();
    }

    // ---------- 奖励管理 ----------
    public static void SaveReward(ChoreReward reward)
    {
        var idx = Store.Rewards.FindIndex(r => r.Id == reward.Id);
        if (idx >= 0) Store.Rewards[idx] = reward;
        else
        {
            reward.Id = NewId();
            reward.Custom = true;
            Store.Rewards.Add(reward);
        }
        Save();
    }

    public static void DeleteReward(string id)
    {
        Store.Rewards.RemoveAll(r => r.Id == id);
        Save();
    }

    // ---------- 统计 ----------
    public class DayStat
    {
        public DateTime Day { get; init; }
        public string WeekLabel { get; init; } = "一";
        public int Points { get; init; }
        public int Count { get; init; }
        public bool IsToday { get; init; }
    }

    /// <summary>
    /// offset 0 is the current week, -1 the week before. If today is Sunday, dow becomes 7, so the
    /// week starts on the Monday six days earlier.
    /// </summary>
    public static List<DateTime> WeekDates(int offset)
    {
        var today = DateTime.Today;
        // 周一为起点：DayOfWeek 周日=0，周一=1 ... 周六=6
        var dow = (int)today.DayOfWeek; if (dow == 0) dow = 7;
        var monday = today.AddDays(1 - dow).AddDays(offset * 7);
        return Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).ToList();
    }

    public static List<DayStat> WeekStats(int offset)
    {
        // The labels run Monday to Sunday, matching the order of WeekDates.
        var labels = new[] { "一", "二", "三", "四", "五", "六", "日" };
        var list = new List<DayStat>();
        var i = 0;
        foreach (var d in WeekDates(offset))
        {
            var key = d.ToString("yyyy-MM-dd");
            var confirmed = Store.Records.Where(r => r.Date == key && r.Status == ChoreStatus.Confirmed).ToList();
            list.Add(new DayStat
            {
                Day = d,
                WeekLabel = labels[i],
                Points = confirmed.Sum(r => r.Points),
                Count = confirmed.Count,
                IsToday = d == DateTime.Today,
            });
            i++;
        }
        return list;
    }

    public static List<(string Name, string Emoji, int Count)> TopTasks(int offset)
    {
        var keys = new HashSet<string>(WeekDates(offset).Select(d => d.ToString("yyyy-MM-dd")));
        // Tasks are grouped by the name stored on each record, so a renamed task counts
        // separately. The result is the top three by confirmed count.
        return Store.Records
            .Where(r => keys.Contains(r.Date) && r.Status == ChoreStatus.Confirmed)
            .GroupBy(r => r.TaskName)
            .Select(g => (Name: g.Key, Emoji: g.Last().TaskEmoji, Count: g.Count()))
            .OrderByDescending(x => x.Count)
            .Take(3)
            .ToList();
    }

    /// <summary>
    /// Uses the first 8 hex digits of a new GUID, which is short but not guaranteed unique.
    /// </summary>
    static string NewId() => Guid.NewGuid().ToString("N")[..8];
}
