using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Maui.ApplicationModel;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// 主页 ViewModel：应用网格 + 顶部时钟/剩余时间 + 头像问候 + 天气播报。
/// </summary>
public class HomeViewModel : BaseViewModel
{
    /// <summary>应用网格。</summary>
    public ObservableCollection<AppItem> Apps { get; } = new();

    /// <summary>头像 emoji 的候选池——没有保存头像时按昵称稳定 hash 取一个，同一个昵称每次看到的头像都一致。</summary>
    private static readonly string[] Avatars =
        { "🐯", "🐰", "🐻", "🐼", "🦁", "🐸", "🐥", "🐨", "🦊", "🐶", "🐱", "🐵" };

    /// <summary>
    /// System.Timers fires on a thread-pool thread, so OnClockTick posts the property updates
    /// to the UI thread.
    /// </summary>
    private readonly System.Timers.Timer _clockTimer = new(1000);
    private string _clockText = string.Empty;
    private string _remainingText = string.Empty;
    private string _greeting = "你好呀！";
    private bool _gamesVisible = true;
    private string _nickname = "小朋友";
    private string _avatarEmoji = "🐯";
    private string _weatherEmoji = "🌡️";
    private string _weatherText = string.Empty;
    private string _weatherCity = string.Empty;
    private string _accountBadge = "🟢 离线模式";
    private string _accountDetail = "数据保存在本机";
    private bool _isOffline = true;

    // ========== 账户状态（轻量卡片用的数据源） ==========

    /// <summary>账户徽章文案（"🟢 离线模式" / "☁️ 已联网"）。</summary>
    public string AccountBadge
    {
        get => _accountBadge;
        set => SetProperty(ref _accountBadge, value);
    }

    /// <summary>账户副标题（家长服务器地址等一句补充信息）。</summary>
    public string AccountDetail
    {
        get => _accountDetail;
        set => SetProperty(ref _accountDetail, value);
    }

    /// <summary>是否为离线模式。</summary>
    public bool IsOffline
    {
        get => _isOffline;
        set => SetProperty(ref _isOffline, value);
    }

    /// <summary>展示用的孩子昵称。空串由 <see cref="LoadProfile"/> 兜底成"小朋友"，避免问候语里出现空字符。</summary>
    public string Nickname
    {
        get => _nickname;
        set => SetProperty(ref _nickname, value);
    }

    /// <summary>昵称旁的 emoji 头像：用保存的头像（新手引导、账号页），没有时从候选池里 hash 出稳定一个。</summary>
    public string AvatarEmoji
    {
        get => _avatarEmoji;
        set => SetProperty(ref _avatarEmoji, value);
    }

    /// <summary>顶栏显示的当前时间（HH:mm）。</summary>
    public string ClockText
    {
        get => _clockText;
        set => SetProperty(ref _clockText, value);
    }

    /// <summary>当日剩余可用时长文案；使用时间到上限则切换成"时间用完"。</summary>
    public string RemainingText
    {
        get => _remainingText;
        set => SetProperty(ref _remainingText, value);
    }

    /// <summary>按时段算出的问候语（早上 / 中午 / 下午 / 晚上 / 夜深），结合 Nickname 拼成完整一句话。</summary>
    public string Greeting
    {
        get => _greeting;
        set => SetProperty(ref _greeting, value);
    }

    /// <summary>是否显示小游戏板块。受家长关闭开关影响，决定首页 GameEntry 是否显示。</summary>
    public bool GamesVisible
    {
        get => _gamesVisible;
        set => SetProperty(ref _gamesVisible, value);
    }

    /// <summary>是否显示联网内容板块。</summary>
    private bool _onlineContentVisible;

    public bool OnlineContentVisible
    {
        get => _onlineContentVisible;
        set => SetProperty(ref _onlineContentVisible, value);
    }

    /// <summary>
    /// 是否显示「💡 今日护眼提醒」条。
    /// </summary>
    private bool _eyeCareVisible;

    public bool EyeCareVisible
    {
        get => _eyeCareVisible;
        set => SetProperty(ref _eyeCareVisible, value);
    }

    /// <summary>
    /// 由 HomePage 在出现时调用：按护眼规则决定是否显示提醒条。
    /// </summary>
    public void RefreshEyeCare()
    {
        EyeCareVisible = KidsSafeDesktop.Helpers.EyeCareRules.IsEffectivelyOn(
            ServiceProvider.Get<ISettingsService>().Current);
    }

    /// <summary>天气播报：当前天气 emoji。</summary>
    public string WeatherEmoji
    {
        get => _weatherEmoji;
        set => SetProperty(ref _weatherEmoji, value);
    }

    /// <summary>天气播报：当前温度描述（如"28° 北京 · 晴"）。</summary>
    public string WeatherText
    {
        get => _weatherText;
        set => SetProperty(ref _weatherText, value);
    }

    private ObservableCollection<WeatherHour> _weatherHours = new();
    private ObservableCollection<WeatherAlert> _weatherAlerts = new();
    private bool _hasWeatherAlerts;

    /// <summary>是否显示天气卡片。获取不到天气时为 false，由 HomePage 直接隐藏整条播报区。</summary>
    public bool WeatherVisible
    {
        get => _weatherVisible;
        set => SetProperty(ref _weatherVisible, value);
    }

    /// <summary>当前城市名（单独一块展示）。</summary>
    public string WeatherCity
    {
        get => _weatherCity;
        set => SetProperty(ref _weatherCity, value);
    }

    /// <summary>后续几小时的温度/图标列表，HomePage 绑定成横向滚动条。</summary>
    public ObservableCollection<WeatherHour> WeatherHours
    {
        get => _weatherHours;
        set => SetProperty(ref _weatherHours, value);
    }

    /// <summary>气象预警，HomePage 醒目地展示，没有就不显示。</summary>
    public ObservableCollection<WeatherAlert> WeatherAlerts
    {
        get => _weatherAlerts;
        set => SetProperty(ref _weatherAlerts, value);
    }

    public bool HasWeatherAlerts
    {
        get => _hasWeatherAlerts;
        set => SetProperty(ref _hasWeatherAlerts, value);
    }

    private bool _weatherVisible;

    /// <summary>点按钮时由 HomePage 处理的事件（方便 HomeViewModel 不直接耦合 Shell.Navigation）。</summary>
    public event EventHandler<AppItem>? AppLaunchRequested;

    /// <summary>点"家长管理"时触发。</summary>
    public event EventHandler? ParentRequested;

    /// <summary>点账户卡片时触发。</summary>
    public event EventHandler? AccountRequested;

    public HomeViewModel()
    {
        // 监听账户状态变化（登录/退出）：卡片实时切换，不必退出主页再回来。
        ServiceProvider.Get<IAccountService>().Changed += (_, _) => LoadAccount();
    }

    public void Start()
    {
        LoadProfile();
        LoadAccount();
        // Start subscribes every time it is called while Stop only stops the timer, so each extra
        // Start adds another handler and ticks run the update repeatedly.
        _clockTimer.Elapsed += OnClockTick;
        _clockTimer.Start();
        UpdateClock();
        UpdateRemaining();
    }

    /// <summary>刷新账户卡片：未登录 → 离线模式；已登录 → 家长服务器地址。</summary>
    public void LoadAccount()
    {
        var account = ServiceProvider.Get<IAccountService>().Current;
        IsOffline = account.Mode == AccountMode.Offline;
        if (IsOffline)
        {
            AccountBadge = "🟢 离线模式";
            AccountDetail = "数据保存在本机";
        }
        else
        {
            AccountBadge = "☁️ 已联网";
            AccountDetail = "家长服务器 · " +
                            (string.IsNullOrWhiteSpace(account.ServerUrl) ? "已连接" : account.ServerUrl);
        }
    }

    public void LoadProfile()
    {
        // 昵称为空时显示"小朋友"兜底，避免问候语/头像出现空串
        var raw = ServiceProvider.Get<ISettingsService>().Current.Nickname;
        var saved = ServiceProvider.Get<ISettingsService>().Current.AvatarEmoji;
        // Writes the field directly and raises Nickname itself below, after the avatar is set.
        _nickname = string.IsNullOrWhiteSpace(raw) ? "小朋友" : raw.Trim();
        // StableHash is non-negative, so the modulo index stays within 0..11.
        AvatarEmoji = string.IsNullOrWhiteSpace(saved) ? Avatars[StableHash(_nickname) % Avatars.Length] : saved;
        OnPropertyChanged(nameof(Nickname));
        OnPropertyChanged(nameof(AvatarEmoji));
    }

    /// <summary>允许家长在主页直接改昵称（超过 8 字就截断），保存后立刻刷新问候语；保存过的头像不变。</summary>
    public async Task SetNicknameAsync(string raw)
    {
        var name = (raw ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(name)) name = "小朋友";
        // Length counts UTF-16 units, so an emoji in a name counts as two and a cut at 8 may split
        // a surrogate pair.
        if (name.Length > 8) name = name.Substring(0, 8);
        ServiceProvider.Get<ISettingsService>().Current.Nickname = name;
        await ServiceProvider.Get<ISettingsService>().SaveAsync();
        LoadProfile();
        // Called to rebuild Greeting with the new name; the clock text is refreshed too.
        UpdateClock();
    }

    /// <summary>把字符串映射成一个稳定的非负整数，仅用于头像候选池取模。用自己的 31 进制滚动 hash，不依赖 GetHashCode，保证每次冷启动选出来的头像都一样。</summary>
    private static int StableHash(string s)
    {
        var h = 0;
        // Masking to 31 bits after each step keeps h non-negative. Example: "a" (97) gives 97, and
        // 97 % 12 = 1, choosing "🐰".
        foreach (var c in s) h = unchecked((h * 31 + c) & 0x7fffffff);
        return h;
    }

    public void Stop()
    {
        _clockTimer.Stop();
    }

    public async Task RefreshAppsAsync()
    {
        Apps.Clear();
        var settings = ServiceProvider.Get<ISettingsService>();
        var catalog = ServiceProvider.Get<IAppCatalogService>();
        foreach (var app in settings.Current.AllowedApps)
        {
            if (!string.IsNullOrEmpty(app.PackageName))
            {
                try
                {
                    // Icon is written onto the settings' own AppItem objects, so the fetched icon
                    // stays on them between refreshes.
                    app.Icon = await catalog.GetAppIconAsync(app.PackageName);
                }
                catch
                {
                    // 图标获取失败不影响显示
                }
            }
            Apps.Add(app);
        }
        GamesVisible = settings.Current.GamesEnabled;
        OnlineContentVisible = settings.Current.OnlineContentEnabled;
    }

    public void UpdateRemaining()
    {
        var time = ServiceProvider.Get<IScreenTimeService>();
        RemainingText = time.IsLockedOut
            ? "今天的时间用完啦"
            : "剩余 " + Format(ServiceProvider.Get<IScreenTimeService>().Remaining);
    }

    private void OnClockTick(object? sender, ElapsedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateClock();
            UpdateRemaining();
        });
    }

    private void UpdateClock()
    {
        var now = DateTime.Now;
        ClockText = now.ToString("HH:mm");
        var part = now.Hour switch
        {
            < 6 => "夜深啦",
            < 12 => "早上好",
            < 14 => "中午好",
            < 18 => "下午好",
            _ => "晚上好"
        };
        Greeting = Nickname switch
        {
            // "小朋友"代表默认昵称未被家长/孩子改动过，此时只说"…呀！"更口语化；
            // 否则用孩子自己的名字拼成"…，昵称！"的自然语序
            "小朋友" => part + "呀！",
            _ => part + "，" + Nickname + "！"
        };
    }

    public async Task LoadWeatherAsync()
    {
        try
        {
            // 读家长设置里的城市
            var city = ServiceProvider.Get<ISettingsService>().Current.WeatherCity;
            var forecast = await ServiceProvider.Get<IWeatherService>().GetForecastAsync(city);
            // A null forecast and any exception both hide the whole weather area rather than
            // showing stale or partial data.
            if (forecast is null)
            {
                WeatherVisible = false;
                return;
            }

            WeatherEmoji = forecast.Emoji;
            WeatherCity = forecast.City;
            WeatherText = $"{forecast.TempC:0}° {forecast.City} · {forecast.Description}";
            WeatherVisible = true;
            // 逐小时预报 + 预警都整体换一次引用（而不是逐项改），让 HomePage 的绑定直接刷新
            WeatherHours = new(forecast.Hours);
            WeatherAlerts = new(forecast.Alerts);
            HasWeatherAlerts = forecast.Alerts.Count > 0;
        }
        catch
        {
            WeatherVisible = false;
        }
    }

    public void RequestLaunch(AppItem app) => AppLaunchRequested?.Invoke(this, app);
    public void RequestParent() => ParentRequested?.Invoke(this, EventArgs.Empty);
    public void RequestAccount() => AccountRequested?.Invoke(this, EventArgs.Empty);

    private static string Format(TimeSpan t)
    {
        // Hours use TotalHours so 26 hours shows as 26, not 2; minutes and seconds are the
        // remainder parts. Example: 1 h 5 min 30 s gives "1 小时 5 分", seconds dropped.
        if (t.TotalHours >= 1)
            return $"{(int)t.TotalHours} 小时 {t.Minutes} 分";
        if (t.TotalMinutes >= 1)
            return $"{t.Minutes} 分 {t.Seconds} 秒";
        // Negative remaining time is not clamped and would show negative seconds.
        return $"{t.Seconds} 秒";
    }
}
