using System.Collections.ObjectModel;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// One selectable row in the installed-app catalog; Selected only drives the UI until SaveAsync or
/// ToggleApp copies it into AllowedApps.
/// </summary>
public class CatalogEntry : BaseViewModel
{
    public CatalogEntry(AppItem app, bool selected)
    {
        App = app;
        // Assigns the backing field so constructing an entry raises no change notification.
        _selected = selected;
    }

    public AppItem App { get; }

    private bool _selected;
    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }
}

/// <summary>
/// Edits the live settings object in place; most setters write through at once, but nothing reaches
/// storage until SaveAsync or a successful server login or sync.
/// </summary>
public class ParentDashboardViewModel : BaseViewModel
{
    private readonly ISettingsService _settings;

    private int _dailyLimitMinutes = 60;
    private string _newPin = string.Empty;
    private string _status = string.Empty;
    private string _newSite = string.Empty;
    private bool _gamesEnabled = true;
    private bool _eyeCareEnabled;
    private double _eyeCareIntensity = 0.22;
    private bool _eyeCareAutoEnabled;
    private int _eyeCareAutoStartHour = 19;
    private int _eyeCareAutoEndHour = 7;
    private string _serverUrl = string.Empty;
    private bool _serverEnabled;
    private string _serverPin = string.Empty;
    private string _serverUser = string.Empty;
    private string _serverStatus = string.Empty;
    private bool _onlineContentEnabled;
    private string _liveStatus = string.Empty;
    private ILiveSyncService? _live;

    public ObservableCollection<CatalogEntry> Catalog { get; } = new();
    public ObservableCollection<string> AllowedSites { get; } = new();
    public ObservableCollection<GameToggle> Games { get; } = new();

    public bool GamesEnabled
    {
        get => _gamesEnabled;
        // Writes to settings only when the value really changed, so rebinding with the same value
        // does not touch settings.
        set { if (SetProperty(ref _gamesEnabled, value)) _settings.Current.GamesEnabled = value; }
    }

    // 锁定模式 & 防退出开关。
    public bool KioskLockEnabled
    {
        // Kiosk and anti-exit flags live in Preferences, not in the settings object, so SaveAsync
        // and server sync never change them.
        get => Microsoft.Maui.Storage.Preferences.Get("kiosk_lock_task", false);
        set
        {
            // Returns early on an unchanged value so the status message is not overwritten by a
            // no-op toggle.
            if (Microsoft.Maui.Storage.Preferences.Get("kiosk_lock_task", false) == value) return;
            Microsoft.Maui.Storage.Preferences.Set("kiosk_lock_task", value);
            OnPropertyChanged(nameof(KioskLockEnabled));
            Status = value
                ? "已开启锁定模式：返回主页后生效（首次会弹系统「固定」确认框）"
                : "已关闭锁定模式：返回主页后生效";
        }
    }

    public bool AntiExitEnabled
    {
        // Unlike the kiosk flag this defaults to true, so anti-exit is on until a parent turns it
        // off.
        get => Microsoft.Maui.Storage.Preferences.Get("anti_exit_guard", true);
        set
        {
            if (Microsoft.Maui.Storage.Preferences.Get("anti_exit_guard", true) == value) return;
            Microsoft.Maui.Storage.Preferences.Set("anti_exit_guard", value);
            OnPropertyChanged(nameof(AntiExitEnabled));
            Status = value
                ? "已开启防退出：被切到后台会立刻自动回到儿童桌面"
                : "已关闭防退出：可以正常切出儿童桌面";
        }
    }

    public int DailyLimitMinutes
    {
        get => _dailyLimitMinutes;
        set { if (SetProperty(ref _dailyLimitMinutes, value)) _settings.Current.DailyLimitMinutes = value; }
    }

    public string NewPin
    {
        get => _newPin;
        set => SetProperty(ref _newPin, value);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string NewSite
    {
        get => _newSite;
        set => SetProperty(ref _newSite, value);
    }

    public string ServerUrl
    {
        get => _serverUrl;
        set { if (SetProperty(ref _serverUrl, value)) _settings.Current.ServerUrl = value; }
    }

    public bool ServerEnabled
    {
        get => _serverEnabled;
        set { if (SetProperty(ref _serverEnabled, value)) _settings.Current.ServerEnabled = value; }
    }

    public bool OnlineContentEnabled
    {
        get => _onlineContentEnabled;
        set
        {
            // The status text only changes on a real toggle, not on every binding write.
            if (!SetProperty(ref _onlineContentEnabled, value)) return;
            _settings.Current.OnlineContentEnabled = value;
            Status = value
                ? "已开启在线内容：需要填好服务器地址，内容只来自这台服务器"
                : "已关闭在线内容：宝宝听/宝宝看/亲子阅/电子课本只用本机内置内容";
        }
    }

    public string ServerPin
    {
        get => _serverPin;
        set => SetProperty(ref _serverPin, value);
    }

    public string ServerUser
    {
        get => _serverUser;
        set => SetProperty(ref _serverUser, value);
    }

    public string ServerStatus
    {
        get => _serverStatus;
        set => SetProperty(ref _serverStatus, value);
    }

    public string LiveStatus
    {
        get => _liveStatus;
        set => SetProperty(ref _liveStatus, value);
    }

    public event EventHandler? Saved;

    /* ------------------  防蓝光滤镜  ------------------ */
    public bool EyeCareEnabled
    {
        get => _eyeCareEnabled;
        set
        {
            if (SetProperty(ref _eyeCareEnabled, value))
            {
                _settings.Current.EyeCareEnabled = value;
                // The status sentence depends on this flag, so it must be re-raised here as well.
                OnPropertyChanged(nameof(EyeCareStatusText));
            }
        }
    }

    public double EyeCareIntensity
    {
        get => _eyeCareIntensity;
        set
        {
            if (SetProperty(ref _eyeCareIntensity, value))
            {
                _settings.Current.EyeCareIntensity = value;
                OnPropertyChanged(nameof(EyeCareIntensityText));
                OnPropertyChanged(nameof(EyeCareStatusText));
            }
        }
    }

    public bool EyeCareAutoEnabled
    {
        get => _eyeCareAutoEnabled;
        set
        {
            if (SetProperty(ref _eyeCareAutoEnabled, value))
            {
                _settings.Current.EyeCareAutoEnabled = value;
                OnPropertyChanged(nameof(EyeCareStatusText));
            }
        }
    }

    public int EyeCareAutoStartHour
    {
        get => _eyeCareAutoStartHour;
        set
        {
            if (SetProperty(ref _eyeCareAutoStartHour, value))
            {
                _settings.Current.EyeCareAutoStartHour = value;
                OnPropertyChanged(nameof(EyeCareStatusText));
            }
        }
    }

    public int EyeCareAutoEndHour
    {
        get => _eyeCareAutoEndHour;
        set
        {
            if (SetProperty(ref _eyeCareAutoEndHour, value))
            {
                _settings.Current.EyeCareAutoEndHour = value;
                OnPropertyChanged(nameof(EyeCareStatusText));
            }
        }
    }

    /// <summary>强度滚动条上方的百分比提示，顺手告诉大人这个强度「算强吗」。</summary>
    public string EyeCareIntensityText
    {
        get
        {
            // Rounds the 0..1 intensity to a whole percent, e.g. 0.22 gives 22 and falls in the
            // soft band.
            var pct = (int)System.Math.Round(_eyeCareIntensity * 100);
            // Bands are checked in order, so each upper bound is exclusive: 0.15 already counts as
            // soft and 0.4 as standard.
            var label = _eyeCareIntensity switch
            {
                < 0.15 => "（关闭级）",
                < 0.4 => "（柔和）",
                < 0.7 => "（标准）",
                _ => "（强力）"
            };
            return $"滤镜强度 {pct}% {label}";
        }
    }

    /// <summary>一句话把「设置」和「此刻实际生效吗」讲清楚。</summary>
    public string EyeCareStatusText
    {
        get
        {
            // Reads the settings object rather than the fields; the setters write through first,
            // so both agree when this is re-raised.
            var s = _settings.Current;
            var effective = EyeCareRules.IsEffectivelyOn(s);
            // Always-on wins over the schedule, so the scheduled text is shown only when always-on
            // is off.
            if (s.EyeCareEnabled)
                return $"当前生效中 ✅（常开，{(int)System.Math.Round(EyeCareRules.ToOpacity(s.EyeCareIntensity) * 100)}% 遮罩）";
            if (s.EyeCareAutoEnabled && effective)
                return "定时生效中 ✅（" + EyeCareRules.DescribeRange(s) + "）";
            return effective ? "当前生效中 ✅" : "当前未生效（到设定时段会自动开启）";
        }
    }

    public event EventHandler? ExitRequested;

    public string VersionText => AppVersion.Display;

    public ParentDashboardViewModel()
    {
        // Fields are seeded directly so loading does not write back to settings or raise change
        // events.
        _settings = ServiceProvider.Get<ISettingsService>();
        _dailyLimitMinutes = _settings.Current.DailyLimitMinutes;
        _gamesEnabled = _settings.Current.GamesEnabled;
        _serverUrl = _settings.Current.ServerUrl;
        _serverEnabled = _settings.Current.ServerEnabled;
        _onlineContentEnabled = _settings.Current.OnlineContentEnabled;
        _eyeCareEnabled = _settings.Current.EyeCareEnabled;
        _eyeCareIntensity = _settings.Current.EyeCareIntensity;
        _eyeCareAutoEnabled = _settings.Current.EyeCareAutoEnabled;
        _eyeCareAutoStartHour = _settings.Current.EyeCareAutoStartHour;
        _eyeCareAutoEndHour = _settings.Current.EyeCareAutoEndHour;

        foreach (var site in _settings.Current.AllowedSites)
            AllowedSites.Add(site);

        foreach (var g in GameCatalog.All)
            Games.Add(new GameToggle(g, _settings.Current.IsGameEnabled(g.Type)));
    }

    public async Task LoginServerAsync()
    {
        var ok = await ServiceProvider.Get<IServerSyncService>().LoginAsync(ServerUser, ServerPin);
        ServerStatus = ServiceProvider.Get<IServerSyncService>().Status;
        // The PIN is cleared whether login succeeds or fails so it does not stay in the form.
        ServerPin = string.Empty;
        if (ok)
        {
            await _settings.SaveAsync();
            RefreshLive();
        }
    }

    public async Task SyncServerAsync()
    {
        var ok = await ServiceProvider.Get<IServerSyncService>().PullAsync();
        ServerStatus = ServiceProvider.Get<IServerSyncService>().Status;
        if (ok)
        {
            await _settings.SaveAsync();
            // Rebinds only after a successful pull; the live channel is restarted either way.
            await RebindAsync();
        }
        RefreshLive();
    }

    /// <summary>启动实时推送通道并刷新通道状态。</summary>
    private void RefreshLive()
    {
        try
        {
            // The service is fetched once and reused, so Attach and Detach see the same instance.
            _live ??= ServiceProvider.Get<ILiveSyncService>();
            _live.Start();
            LiveStatus = "实时通道：" + _live.Status;
        }
        catch (Exception ex)
        {
            NavFx.Log(ex);
        }
    }

    /// <summary>订阅设置更新的推送：收到就重新绑定界面。</summary>
    public void Attach()
    {
        try
        {
            _live ??= ServiceProvider.Get<ILiveSyncService>();
            // Unsubscribing first keeps repeated Attach calls from stacking duplicate handlers.
            _live.ConfigUpdated -= OnLiveConfigUpdated;
            _live.ConfigUpdated += OnLiveConfigUpdated;
            LiveStatus = "实时通道：" + _live.Status;
        }
        catch (Exception ex)
        {
            NavFx.Log(ex);
        }
    }

    public void Detach()
    {
        if (_live != null) _live.ConfigUpdated -= OnLiveConfigUpdated;
    }

    private void OnLiveConfigUpdated(object? sender, string message)
    {
        // Pushes may arrive on a background thread; rebinding touches bound collections and must
        // run on the UI thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // Falls back to the pushed message when the channel instance is missing.
                LiveStatus = "实时通道：" + (_live?.Status ?? message);
                Status = "☁\uFE0F " + message;
                await RebindAsync();
            }
            catch (Exception ex)
            {
                NavFx.Log(ex);
            }
        });
    }

    /// <summary>
    /// Reloads every field from settings and raises change events by hand, bypassing setters so
    /// nothing is written back to settings.
    /// </summary>
    public async Task RebindAsync()
    {
        _dailyLimitMinutes = _settings.Current.DailyLimitMinutes;
        OnPropertyChanged(nameof(DailyLimitMinutes));

        _gamesEnabled = _settings.Current.GamesEnabled;
        OnPropertyChanged(nameof(GamesEnabled));

        AllowedSites.Clear();
        foreach (var site in _settings.Current.AllowedSites)
            AllowedSites.Add(site);

        // Rebuilt rather than updated because GameToggle takes its state only at construction.
        Games.Clear();
        foreach (var g in GameCatalog.All)
            Games.Add(new GameToggle(g, _settings.Current.IsGameEnabled(g.Type)));

        _serverUrl = _settings.Current.ServerUrl;
        OnPropertyChanged(nameof(ServerUrl));
        _serverEnabled = _settings.Current.ServerEnabled;
        OnPropertyChanged(nameof(ServerEnabled));

        _onlineContentEnabled = _settings.Current.OnlineContentEnabled;
        OnPropertyChanged(nameof(OnlineContentEnabled));

        _eyeCareEnabled = _settings.Current.EyeCareEnabled;
        OnPropertyChanged(nameof(EyeCareEnabled));
        _eyeCareIntensity = _settings.Current.EyeCareIntensity;
        OnPropertyChanged(nameof(EyeCareIntensity));
        _eyeCareAutoEnabled = _settings.Current.EyeCareAutoEnabled;
        OnPropertyChanged(nameof(EyeCareAutoEnabled));
        _eyeCareAutoStartHour = _settings.Current.EyeCareAutoStartHour;
        OnPropertyChanged(nameof(EyeCareAutoStartHour));
        _eyeCareAutoEndHour = _settings.Current.EyeCareAutoEndHour;
        OnPropertyChanged(nameof(EyeCareAutoEndHour));
        // Derived texts depend on several fields, so they are raised once after all are set.
        OnPropertyChanged(nameof(EyeCareStatusText));
        OnPropertyChanged(nameof(EyeCareIntensityText));

        await LoadCatalogAsync();
    }

    public async Task LoadCatalogAsync()
    {
        // Cleared before the await, so the list stays empty while installed apps and icons load.
        Catalog.Clear();
        var catalogSvc = ServiceProvider.Get<IAppCatalogService>();
        var installed = await catalogSvc.GetInstalledAppsAsync();
        var allowed = _settings.Current.AllowedApps;

        foreach (var app in installed)
        {
            // 有包名的应用顺手拉一下图标。
            if (!string.IsNullOrEmpty(app.PackageName))
            {
                try { app.Icon = await catalogSvc.GetAppIconAsync(app.PackageName!); }
                catch { /* 没提取到就保留原来的图标 */ }
            }
            // Matching uses SameAs, not reference equality, since installed and saved entries are
            // separate objects.
            var isAllowed = allowed.Any(a => a.SameAs(app));
            Catalog.Add(new CatalogEntry(app, isAllowed));
        }
    }

    /// <summary>
    /// Applies one row's change to settings at once, without saving.
    /// </summary>
    public void ToggleApp(CatalogEntry entry)
    {
        var allowed = _settings.Current.AllowedApps;
        var existing = allowed.FirstOrDefault(a => a.SameAs(entry.App));

        if (entry.Selected && existing == null)
            allowed.Add(entry.App);
        else if (!entry.Selected && existing != null)
            allowed.Remove(existing);
    }

    public async Task SaveAsync()
    {
        // Sync catalog selections into settings
        var allowed = _settings.Current.AllowedApps;
        // Repeats the ToggleApp logic for every row so unsaved checkbox changes are not lost.
        foreach (var entry in Catalog)
        {
            var existing = allowed.FirstOrDefault(a => a.SameAs(entry.App));
            if (entry.Selected && existing == null)
                allowed.Add(entry.App);
            else if (!entry.Selected && existing != null)
                allowed.Remove(existing);
        }

        // A blank field means keep the current PIN; a short one stops the save before sites, games
        // or storage are touched, though app selections above are already applied.
        if (!string.IsNullOrWhiteSpace(NewPin))
        {
            if (NewPin.Length < 4)
            {
                Status = "密码至少需要 4 位";
                return;
            }
            _settings.SetPin(NewPin);
            NewPin = string.Empty;
        }

        _settings.Current.AllowedSites = AllowedSites.ToList();
        var enabledGames = Games.Where(g => g.IsOn).Select(g => g.Info.Type.ToString()).ToList();
        // When every game is on the list is stored empty, so an empty list stands for all enabled.
        if (enabledGames.Count == Games.Count)
            enabledGames.Clear();
        _settings.Current.EnabledGames = enabledGames;

        await _settings.SaveAsync();

        // 新的每日时长当场生效：时长守护重新起算（已用时间先存下），回到桌面时锁定状态已是新的。
        var time = ServiceProvider.Get<IScreenTimeService>();
        time.Stop();
        time.Start();

        // 保存后刷新一次防蓝光滤镜。
        EyeCare.Refresh();

        Status = "已保存 ✓";
        Saved?.Invoke(this, EventArgs.Empty);
    }

    public void AddSite()
    {
        // Trims before the duplicate check so padded input does not add a second copy.
        var site = NewSite?.Trim();
        if (string.IsNullOrWhiteSpace(site)) return;
        if (!AllowedSites.Contains(site))
            AllowedSites.Add(site);
        NewSite = string.Empty;
    }

    public void RemoveSite(string site) => AllowedSites.Remove(site);

    public void ClearLeaderboard()
    {
        ServiceProvider.Get<ILeaderboardService>().Clear();
        Status = "排行榜已清空";
    }

    public void RequestExit() => ExitRequested?.Invoke(this, EventArgs.Empty);
}
