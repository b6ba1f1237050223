using System.Globalization;
using System.Text.Json.Serialization;

namespace KidsSafeDesktop.Models;

/// <summary>给家长的小纸条（一句话 + 写下的日期时间）。</summary>
public class ParentLetter
{
    /// <summary>
    /// Date is "yyyy-MM-dd" and Time "HH:mm", kept as text like MoodEntry.
    /// </summary>
    public string Date { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// 显示用时间：今天 / 昨天 / 几月几日（不是今年的带上年份）+ 时间。An unreadable Date is shown
    /// as stored.
    /// </summary>
    [JsonIgnore]
    public string TimeText
    {
        get
        {
            if (!DateTime.TryParseExact(Date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return $"{Date} {Time}".Trim();
            var today = DateTime.Today;
            var day = (today - d.Date).Days switch
            {
                0 => "今天",
                1 => "昨天",
                _ => d.Year == today.Year ? d.ToString("M月d日", CultureInfo.InvariantCulture)
                                          : d.ToString("yyyy年M月d日", CultureInfo.InvariantCulture),
            };
            return $"{day} {Time}".Trim();
        }
    }
}
