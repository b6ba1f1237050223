using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Networking;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

public interface IWeatherService
{
    Task<WeatherInfo?> GetCurrentAsync(string city = "auto");
    Task<WeatherForecast?> GetForecastAsync(string city = "auto");
}

/// <summary>
/// 天气服务：基于 Open-Meteo（完全免费、无需 API Key）。
/// 地理编码 geocoding-api.open-meteo.com + 预报 api.open-meteo.com/v1/forecast
/// </summary>
public class WeatherService : IWeatherService
{
    /// <summary>
    /// One shared client for all calls; the 8 s timeout applies per request, so a full fetch with
    /// geocoding and IP fallback can take up to about 24 s.
    /// </summary>
    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(8)
    };

    // KIDSSAFE_WEATHER_URL（如 http://127.0.0.1:5080）把公共天气地址的协议+主机换成本机替身服务器；不设时照原地址访问。
    private static string At(string url) => Environment.GetEnvironmentVariable("KIDSSAFE_WEATHER_URL") is { Length: > 0 } b
        ? b.TrimEnd('/') + url[url.IndexOf('/', url.IndexOf("//") + 2)..] : url;

    public async Task<WeatherInfo?> GetCurrentAsync(string city = "auto")
    {
        if (!HasNetwork()) return null;
        try
        {
            var (lat, lon, cityName) = await ResolveLocationAsync(city);
            if (lat == null || lon == null) return null;

            // Coordinates are formatted to three decimals with the invariant culture, so the query
            // always uses a dot as the decimal separator.
            var url = $"https://api.open-meteo.com/v1/forecast?latitude={lat.Value.ToString("0.000", CultureInfo.InvariantCulture)}&longitude={lon.Value.ToString("0.000", CultureInfo.InvariantCulture)}" +
                      $"&current=temperature_2m,relative_humidity_2m,weather_code,wind_speed_10m&timezone=auto";
            using var resp = await _http.GetAsync(At(url));
            if (!resp.IsSuccessStatusCode) return null;
            using var stream = await resp.Content.ReadAsStreamAsync();
            using var doc = await JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;
            if (!root.TryGetProperty("current", out var cur)) return null;

            return ParseCurrent(cur, cityName);
        }
        catch
        {
            // Every failure, including timeouts and malformed JSON, yields null rather than an
            // exception.
            return null;
        }
    }

    public async Task<WeatherForecast?> GetForecastAsync(string city = "auto")
    {
        if (!HasNetwork()) return null;
        try
        {
            var (lat, lon, cityName) = await ResolveLocationAsync(city);
            if (lat == null || lon == null) return null;

            var url = $"https://api.open-meteo.com/v1/forecast?latitude={lat.Value.ToString("0.000", CultureInfo.InvariantCulture)}&longitude={lon.Value.ToString("0.000", CultureInfo.InvariantCulture)}" +
                      $"&current=temperature_2m,relative_humidity_2m,weather_code,wind_speed_10m" +
                      $"&hourly=temperature_2m,weather_code,precipitation_probability" +
                      $"&forecast_days=1&timezone=auto";
            using var resp = await _http.GetAsync(At(url));
            if (!resp.IsSuccessStatusCode) return null;
            using var stream = await resp.Content.ReadAsStreamAsync();
            using var doc = await JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;
            if (!root.TryGetProperty("current", out var cur)) return null;

            // Hours and Alerts stay at their defaults when the response has no hourly block.
            var forecast = new WeatherForecast
            {
                City = cityName,
                UpdatedAt = DateTime.Now
            };

            forecast.TempC = cur.TryGetProperty("temperature_2m", out var t) ? t.GetDouble() : 0;
            forecast.Humidity = cur.TryGetProperty("relative_humidity_2m", out var h) ? h.GetInt32() : 0;
            forecast.WindKmh = cur.TryGetProperty("wind_speed_10m", out var wd) ? wd.GetDouble() : 0;
            forecast.Code = cur.TryGetProperty("weather_code", out var c) ? c.GetInt32() : 0;
            forecast.Description = MapDescription(forecast.Code);
            forecast.Emoji = MapEmoji(forecast.Code);

            if (root.TryGetProperty("hourly", out var hourly))
            {
                var hours = BuildHours(hourly);
                forecast.Hours = hours;
                // Alerts are derived only from the twelve-hour window, not the full day.
                forecast.Alerts = DeriveAlerts(hours, forecast.WindKmh);
            }

            return forecast;
        }
        catch
        {
            return null;
        }
    }

    private static bool HasNetwork()
    {
        // If the connectivity API is unavailable on this platform, the request is attempted
        // anyway; failures are then absorbed by the callers' catch blocks.
        try { return Connectivity.Current.NetworkAccess == NetworkAccess.Internet; }
        catch { return true; }
    }

    private static WeatherInfo ParseCurrent(JsonElement cur, string cityName)
    {
        var temp = cur.TryGetProperty("temperature_2m", out var t) ? t.GetDouble() : 0;
        var hum = cur.TryGetProperty("relative_humidity_2m", out var h) ? h.GetInt32() : 0;
        var code = cur.TryGetProperty("weather_code", out var c) ? c.GetInt32() : 0;
        var wind = cur.TryGetProperty("wind_speed_10m", out var w) ? w.GetDouble() : 0;

        return new WeatherInfo
        {
            TempC = temp,
            Humidity = hum,
            WindKmh = wind,
            Code = code,
            Description = MapDescription(code),
            Emoji = MapEmoji(code),
            City = cityName,
            UpdatedAt = DateTime.Now
        };
    }

    private static List<WeatherHour> BuildHours(JsonElement hourly)
    {
        if (!hourly.TryGetProperty("time", out var timeArr) || timeArr.ValueKind != JsonValueKind.Array)
            return new List<WeatherHour>();

        var temps = GetArray(hourly, "temperature_2m");
        var codes = GetArray(hourly, "weather_code");
        var precip = GetArray(hourly, "precipitation_probability");
        var count = timeArr.GetArrayLength();

        // 找当前小时索引（Open-Meteo hourly 与 current 同步，取最接近当前时刻的小时）
        var now = DateTime.Now;
        // Hours are matched against the local clock truncated to the hour; timezone=auto makes the
        // hourly times local to the location, so a city in another zone can shift the start index.
        var startDt = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
        int startIndex = 0;
        for (int i = 0; i < count; i++)
        {
            if (DateTime.TryParse(timeArr[i].GetString(), out var dt) && dt >= startDt)
            {
                startIndex = i;
                break;
            }
            // When no hour parses at or after the current hour, the window starts at index 0
            // rather than being empty.
            if (i == count - 1) startIndex = 0;
        }

        var result = new List<WeatherHour>();
        // At most twelve hours are taken; with forecast_days=1, a start late in the day leaves
        // fewer, e.g. start index 20 of 24 gives 4 hours.
        for (int i = 0; i < Math.Min(12, count - startIndex); i++)
        {
            int idx = startIndex + i;
            // An unparsable time is skipped, so the list can hold fewer than the window size, but
            // TimeLabel still keys off i, so "现在" only appears if the first hour parses.
            if (!DateTime.TryParse(timeArr[idx].GetString(), out var dt)) continue;
            // Missing or short arrays fall back to 0, which maps to clear sky, so a truncated
            // response shows sunshine rather than failing.
            var code = idx < codes.Count ? (int)Math.Round(codes[idx]) : 0;
            var temp = idx < temps.Count ? temps[idx] : 0;
            var p = idx < precip.Count ? (int)Math.Round(precip[idx]) : 0;

            result.Add(new WeatherHour
            {
                Time = dt,
                TimeLabel = i == 0 ? "现在" : dt.ToString("HH:00"),
                TempC = temp,
                Code = code,
                Emoji = MapEmoji(code),
                Desc = MapDescription(code),
                PrecipProb = p
            });
        }
        return result;
    }

    private static List<double> GetArray(JsonElement hourly, string name)
    {
        if (hourly.TryGetProperty(name, out var arr) && arr.ValueKind == JsonValueKind.Array)
            return arr.EnumerateArray().Select(x => x.GetDouble()).ToList();
        return new List<double>();
    }

    private static List<WeatherAlert> DeriveAlerts(List<WeatherHour> hours, double currentWind)
    {
        var alerts = new List<WeatherAlert>();
        if (hours.Count == 0) return alerts;

        double maxT = hours.Max(h => h.TempC);
        double minT = hours.Min(h => h.TempC);
        int maxPrecip = hours.Max(h => h.PrecipProb);
        // Thunder and fog are checked over the whole hour window, while wind uses only the current
        // reading, since hourly wind is not requested.
        bool anyThunder = hours.Any(h => h.Code is 95 or 96 or 99);
        bool anyFog = hours.Any(h => h.Code is 45 or 48);

        // Thresholds in °C: 35 to below 38 is a reminder, 38 and above is a warning; e.g. a max of
        // 36.4 shows "约 36°" at level 注意.
        if (maxT >= 35)
            alerts.Add(new WeatherAlert { Level = maxT >= 38 ? "预警" : "注意", Emoji = "🔥",
                Title = maxT >= 38 ? "高温预警" : "高温提醒",
                Desc = $"今日最高约 {maxT:0}°，注意防暑补水" });

        // Any hour at or below 0 °C triggers a frost warning, including exactly zero.
        if (minT <= 0)
            alerts.Add(new WeatherAlert { Level = "预警", Emoji = "🥶",
                Title = "低温结冰预警", Desc = $"最低约 {minT:0}°，注意保暖防滑" });

        if (maxPrecip >= 60)
            alerts.Add(new WeatherAlert { Level = "注意", Emoji = "🌧️",
                Title = "降雨提醒", Desc = $"降水概率最高 {maxPrecip}%，记得带伞 🌂" });

        // Wind in km/h: 30 to below 40 is a reminder, 40 and above a warning.
        if (currentWind >= 30)
            alerts.Add(new WeatherAlert { Level = currentWind >= 40 ? "预警" : "注意", Emoji = "💨",
                Title = currentWind >= 40 ? "大风预警" : "大风提醒",
                Desc = $"当前风速约 {currentWind:0} km/h" });

        if (anyFog)
            alerts.Add(new WeatherAlert { Level = "注意", Emoji = "🌫️",
                Title = "大雾提醒", Desc = "能见度较低，注意交通安全" });

        if (anyThunder)
            alerts.Add(new WeatherAlert { Level = "预警", Emoji = "⛈️",
                Title = "雷阵雨预警", Desc = "可能有雷阵雨，减少户外活动" });

        return alerts;
    }

    /// <summary>
    /// 地区解析：
    ///   - city 为 "auto" 或空 → IP 定位（ipwho.is）→ 兜底
    ///   - 其他          → 先地理编码（Open-Meteo Geocoding），失败再试 IP 定位，再兜底
    /// </summary>
    private async Task<(double? lat, double? lon, string cityName)> ResolveLocationAsync(string city)
    {
        // A null city is treated like an empty one and goes straight to IP lookup.
        var trimmed = (city ?? "").Trim();

        // 用户指定了具体城市 → 优先地理编码
        if (!string.IsNullOrEmpty(trimmed) && trimmed != "auto")
        {
            try
            {
                var q = Uri.EscapeDataString(trimmed);
                var geoUrl = $"https://geocoding-api.open-meteo.com/v1/search?name={q}&count=1&language=zh&format=json";
                using var resp = await _http.GetAsync(At(geoUrl));
                if (resp.IsSuccessStatusCode)
                {
                    using var stream = await resp.Content.ReadAsStreamAsync();
                    using var doc = await JsonDocument.ParseAsync(stream);
                    if (doc.RootElement.TryGetProperty("results", out var results) &&
                        results.ValueKind == JsonValueKind.Array && results.GetArrayLength() > 0)
                    {
                        var first = results[0];
                        // GetProperty throws if a result lacks coordinates; the catch then falls
                        // through to IP lookup.
                        var lat = first.GetProperty("latitude").GetDouble();
                        var lon = first.GetProperty("longitude").GetDouble();
                        // The display name falls back to the untrimmed input when the result lacks
                        // a name.
                        var name = first.TryGetProperty("name", out var nEl) ? nEl.GetString() ?? city : city;
                        return (lat, lon, name);
                    }
                }
            }
            catch { /* 继续兜底 */ }
        }

        // 自动定位 → IP 定位（ipwho.is 免费，无需 key）
        try
        {
            using var resp = await _http.GetAsync(At("https://ipwho.is/"));
            if (resp.IsSuccessStatusCode)
            {
                using var stream = await resp.Content.ReadAsStreamAsync();
                using var doc = await JsonDocument.ParseAsync(stream);
                {
                    var root = doc.RootElement;
                    // The IP service can return a success status with success=false, so the body
                    // flag is checked, not only the HTTP status.
                    if (root.TryGetProperty("success", out var ok) && ok.GetBoolean() &&
                        root.TryGetProperty("latitude", out var la) && root.TryGetProperty("longitude", out var lo))
                    {
                        var cityName = root.TryGetProperty("city", out var c) ? (c.GetString() ?? "这里") : "这里";
                        return (la.GetDouble(), lo.GetDouble(), cityName);
                    }
                }
            }
        }
        catch { /* 继续兜底 */ }

        // 兜底：北京
        return (39.9042, 116.4074, "北京");
    }

    /// <summary>天气码 → Emoji（映射 Open-Meteo weather_code）。</summary>
    public static string MapEmoji(int code) => code switch
    {
        0 => "☀️",
        1 => "🌤️",
        2 => "⛅",
        3 => "☁️",
        45 or 48 => "🌫️",
        51 or 53 or 55 => "🌦️",
        56 or 57 => "🌧️",
        61 or 63 or 65 => "🌧️",
        66 or 67 => "🌧️",
        71 or 73 or 75 => "❄️",
        77 => "🌨️",
        80 or 81 or 82 => "🌦️",
        85 or 86 => "🌨️",
        95 => "⛈️",
        96 or 99 => "⛈️",
        _ => "🌡️"
    };

    /// <summary>天气码 → 文字。</summary>
    public static string MapDescription(int code) => code switch
    {
        0 => "晴",
        1 => "晴间多云",
        2 => "多云",
        3 => "阴",
        45 or 48 => "有雾",
        51 or 53 or 55 => "毛毛雨",
        56 or 57 => "冻雨",
        61 or 63 or 65 => "下雨",
        66 or 67 => "冻雨",
        71 or 73 or 75 => "下雪",
        77 => "小雪粒",
        80 or 81 or 82 => "阵雨",
        85 or 86 => "阵雪",
        95 => "雷阵雨",
        96 or 99 => "雷阵雨伴冰雹",
        _ => "未知"
    };
}
