/*
 * Signs the device in to a configured server and pulls that account's policy over HTTP,
 * overwriting local settings. LoginAsync posts either a username and password, or a device code
 * when the username is blank, then stores the returned token in settings. PullAsync sends that
 * token as a query parameter and hands the response to Apply. Both report the outcome through
 * Status and return false instead of throwing; Normalize builds the base URL both use.
 */
using System.Net.Http.Json;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 服务器账号同步（家长改服务器 → 儿童端下次同步自动生效）：
/// 调 /api/auth/login（家长用用户名/密码、儿童端用设备码）→ 持久化
/// 令牌到 ChildSettings.ServerToken；之后 /api/settings GET 拉取
/// 这个账号名下的策略（时限 / 游戏 / 应用等）覆盖本地。取不到/没启用时保留本地配置。
/// </summary>
public class ServerSyncService : IServerSyncService
{
    // 静态单例 HttpClient：避免每次同步都新建连接。
    static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private readonly ISettingsService _settings;

    /// <summary>上次登录返回的账号名（UI 展示用，便于确认配对成功）。</summary>
    public string? DeviceAccount { get; private set; }

    /// <summary>上次登录是否用配对码通过（true=只读配对，false=家长账号登录）。</summary>
    public bool IsDeviceToken { get; private set; }

    /// <summary>"密码错误 / 无法连接"等最近一次操作的结果文本。</summary>
    public string Status { get; private set; } = string.Empty;

    /// <summary>
    /// Needs both the enabled flag and a non-blank address; LoginAsync checks only the address, not
    /// this flag.
    /// </summary>
    public bool IsConfigured
    {
        get
        {
            var s = _settings.Current;
            return s.ServerEnabled && !string.IsNullOrWhiteSpace(s.ServerUrl);
        }
    }

    public ServerSyncService(ISettingsService settings) { _settings = settings; }

    /// <summary>服务器账号登录：获取并持久化令牌。失败原因写到 Status。</summary>
    public async Task<bool> LoginAsync(string username, string secret)
    {
        try
        {
            var baseUrl = Normalize(_settings.Current.ServerUrl);
            if (baseUrl is null) { Status = "请先填写服务器地址"; return false; }
            if (string.IsNullOrWhiteSpace(secret)) { Status = "请填写密码或配对码"; return false; }

            // 用户名留空时走设备码路径。
            object body = string.IsNullOrWhiteSpace(username)
                ? new { deviceCode = secret.Trim() }
                : new { username = username.Trim(), password = secret };

            var resp = await _http.PostAsJsonAsync(baseUrl + "/api/auth/login", body);
            // On a failure status the body's error field is used if it parses as a login response;
            // otherwise Status falls back to the wrong-password text.
            if (!resp.IsSuccessStatusCode)
            {
                var err = await SafeErrorAsync(resp);
                Status = string.IsNullOrWhiteSpace(err) ? "密码错误" : err!;
                return false;
            }

            var res = await resp.Content.ReadFromJsonAsync<LoginResp>();
            // A success status can still carry ok false or no token; that counts as failure and
            // leaves the stored token untouched.
            if (res is null || !res.ok || string.IsNullOrEmpty(res.token)) { Status = "登录失败"; return false; }

            // The token survives restarts through settings, while DeviceAccount and IsDeviceToken
            // live in memory only.
            _settings.Current.ServerToken = res.token;
            await _settings.SaveAsync();
            DeviceAccount = res.user?.username;
            IsDeviceToken = res.user?.device ?? false;
            Status = IsDeviceToken ? "已配对 ✓（只读同步）" : "已登录 ✓";
            return true;
        }
        catch (Exception ex)
        {
            Status = "连接失败：" + ex.Message;
            return false;
        }
    }

    private static async Task<string?> SafeErrorAsync(HttpResponseMessage resp)
    {
        // Returns null when the body does not parse as that shape, so reading a failed login's
        // error never throws.
        try { return (await resp.Content.ReadFromJsonAsync<LoginResp>())?.error; }
        catch { return null; }
    }

    /// <summary>拉取该账号策略并覆盖本地（需已启用服务器且已登录）。</summary>
    public async Task<bool> PullAsync()
    {
        if (!IsConfigured) { Status = "未启用服务器"; return false; }
        var token = _settings.Current.ServerToken;
        if (string.IsNullOrEmpty(token)) { Status = "请先登录"; return false; }

        try
        {
            var baseUrl = Normalize(_settings.Current.ServerUrl);
            // The token travels in the query string and is escaped so characters such as + or /
            // arrive intact.
            var url = baseUrl + "/api/settings?token=" + Uri.EscapeDataString(token);
            using var resp = await _http.GetAsync(url);
            // A 401 gets its own message prompting a new login; the stored token is kept.
            if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                Status = "令牌失效，请重新登录";
                return false;
            }
            if (!resp.IsSuccessStatusCode) { Status = "拉取失败（" + (int)resp.StatusCode + "）"; return false; }

            var p = await resp.Content.ReadFromJsonAsync<RemoteProfile>();
            if (p is null) { Status = "数据为空"; return false; }

            Apply(p);
            Status = "已同步 ✓ " + DateTime.Now.ToString("HH:mm");
            return true;
        }
        catch (Exception ex)
        {
            Status = "同步失败：" + ex.Message;
            return false;
        }
    }

    /// <summary>用拉取到的策略覆盖本地值。</summary>
    private void Apply(RemoteProfile p)
    {
        var cur = _settings.Current;
        // Limit, game settings, the online switch and the allowed app list always take the server
        // values; the text fields below are taken only when non-blank.
        cur.DailyLimitMinutes = p.DailyLimitMinutes;

        // 游戏开关 / 名单。
        cur.GamesEnabled = p.GamesEnabled;
        // A missing game list becomes empty rather than null.
        cur.EnabledGames = p.EnabledGames ?? new();

        // 昵称 / 城市有值才采纳，避免服务器返回空串把本地的也冲掉。
        if (!string.IsNullOrWhiteSpace(p.Nickname)) cur.Nickname = p.Nickname;
        if (!string.IsNullOrWhiteSpace(p.WeatherCity)) cur.WeatherCity = p.WeatherCity;
        // 播客默认分类，有值才采纳。
        if (!string.IsNullOrWhiteSpace(p.XimalayaDefaultCategory))
            cur.XimalayaDefaultCategory = p.XimalayaDefaultCategory;

        // 主题有值才采纳。
        if (!string.IsNullOrWhiteSpace(p.ThemeId)) cur.ThemeId = p.ThemeId;

        // 在线内容开关。
        cur.OnlineContentEnabled = p.OnlineContentEnabled;

        // 允许的应用以服务器列表为准，跳过没有名称的条目。
        cur.AllowedApps = p.AllowedApps.Where(a => !string.IsNullOrWhiteSpace(a.Name)).Select(a => new AppItem
        {
            Name = a.Name,
            PackageName = a.PackageName,
            LaunchTarget = a.LaunchTarget,
            Emoji = a.Emoji ?? "⭐",
            AccentColor = a.AccentColor ?? "#4C8BF5",
        }).ToList();

        // The save is started but not awaited, so Apply returns before settings reach storage.
        _ = _settings.SaveAsync();

        // 即时让主题服务跟上新 ThemeId。
        ThemeService.Instance.SetTheme(cur.ThemeId);
    }

    private static string? Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var u = raw.Trim();
        if (!u.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            u = "http://" + u;
        return u.TrimEnd('/');
    }

    /// <summary>
    /// Login response body; only ok, token, error, and the user's username and device flag are read
    /// here.
    /// </summary>
    private class LoginResp
    {
        public bool ok { get; set; }
        public string? token { get; set; }
        public string? error { get; set; }
        public LoginUser? user { get; set; }
    }
    private class LoginUser
    {
        public string? id { get; set; }
        public string? name { get; set; }
        public string? username { get; set; }
        public bool device { get; set; }
    }
}
