namespace KidsSafeDesktop.Models;

/// <summary>
/// Current-conditions snapshot; Code is the numeric weather code that Emoji and Description are
/// derived from elsewhere.
/// </summary>
public class WeatherInfo
{
    public double TempC { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🌡️";
    public string City { get; set; } = string.Empty;
    public int Humidity { get; set; }
    public double WindKmh { get; set; }
    public int Code { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>逐小时预报的一个点。</summary>
public class WeatherHour
{
    /// <summary>
    /// Hour-aligned local time, so TimeLabel is formatted from it as whole hours like "14:00".
    /// </summary>
    public DateTime Time { get; set; }          // 本地时间（小时对齐）
    public double TempC { get; set; }
    public int Code { get; set; }
    /// <summary>
    /// Percentage in the range 0 to 100, not a 0..1 fraction.
    /// </summary>
    public int PrecipProb { get; set; }        // 0-100
    public string TimeLabel { get; set; } = string.Empty;   // 给大人看的：“14:00”
    public string Emoji { get; set; } = "🌡️";
    public string Desc { get; set; } = string.Empty;
}

/// <summary>预报里算出来的"风险/提示"。</summary>
public class WeatherAlert
{
    public string Level { get; set; } = "注意";   // 注意 / 提醒 / 较强
    public string Emoji { get; set; } = "⚠️";
    public string Title { get; set; } = string.Empty;   // “今天有雨”
    public string Desc { get; set; } = string.Empty;   // “记得带伞”
}

/// <summary>含逐小时 + 预警提示的完整预报。</summary>
public class WeatherForecast
{
    /// <summary>
    /// Repeats the WeatherInfo fields so one object carries current conditions plus the hour list
    /// and alerts.
    /// </summary>
    public double TempC { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🌡️";
    public string City { get; set; } = string.Empty;
    public int Humidity { get; set; }
    public double WindKmh { get; set; }
    public int Code { get; set; }
    public DateTime UpdatedAt { get; set; }
    /// <summary>
    /// Both lists start empty rather than null, so callers can iterate them without a null check.
    /// </summary>
    public List<WeatherHour> Hours { get; set; } = new();
    public List<WeatherAlert> Alerts { get; set; } = new();
}
