using System.Globalization;
using System.Text.Json.Serialization;

namespace KidsSafeDesktop.Models;

/// <summary>家务难度。</summary>
public enum ChoreDifficulty
{
    Easy,
    Medium,
    Hard,
}

/// <summary>打卡状态：待家长确认 / 已确认 / 已驳回。</summary>
public enum ChoreStatus
{
    Pending,
    Confirmed,
    Rejected,
}

/// <summary>
/// 一次家务打卡记录
/// </summary>
public class ChoreRecord
{
    public string Id { get; set; } = string.Empty;
    public string TaskId { get; set; } = string.Empty;
    /// <summary>
    /// Name and emoji are copied from the task when the record is made, so renaming or deleting the
    /// task later leaves the record as it was.
    /// </summary>
    public string TaskName { get; set; } = string.Empty;
    public string TaskEmoji { get; set; } = "🧹";
    public int Points { get; set; }
    public ChoreDifficulty Difficulty { get; set; }
    /// <summary>
    /// Date is "yyyy-MM-dd" and Time "HH:mm", both as text, so records sort and match by plain
    /// string comparison.
    /// </summary>
    public string Date { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
    public ChoreStatus Status { get; set; }
    public string RejectReason { get; set; } = string.Empty;

    /// <summary>
    /// Date read back as a calendar day; an unreadable Date gives DateTime.MinValue, which never
    /// matches a real day.
    /// </summary>
    [JsonIgnore]
    public DateTime Day =>
        DateTime.TryParseExact(Date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d.Date
            : DateTime.MinValue;
}

/// <summary>
/// 一次奖励兑换记录
/// </summary>
public class ChoreRedemption
{
    public string Id { get; set; } = string.Empty;
    public string RewardId { get; set; } = string.Empty;
    public string RewardName { get; set; } = string.Empty;
    public string RewardEmoji { get; set; } = "🎁";
    /// <summary>Points spent on this reward.</summary>
    public int Points { get; set; }
    public string Date { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
}
