using System.Collections.ObjectModel;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>账户设置页：资料编辑 + 家长服务器连接/离线切换。</summary>
public class AccountPageViewModel : BaseViewModel
{
    private readonly IAccountService _account;

    /// <summary>
    /// Resolves the account service from the app container, so it must be constructed after the
    /// MAUI application has started; the field initialisers seed defaults that Refresh then
    /// overwrites.
    /// </summary>
    public AccountPageViewModel()
    {
        _account = ServiceProvider.Get<IAccountService>();
        Refresh();
    }

    public ObservableCollection<string> Avatars { get; } = new(new[]
    {
        "🐯", "🐰", "🐻", "🐼", "🦁", "🐸", "🐥", "🐨", "🦊", "🐶", "🐱", "🐵"
    });

    /// <summary>
    /// Copies the stored account into the bindable properties; called again after connect and
    /// disconnect so Mode, ModeText and ServerUrl reflect the new state.
    /// </summary>
    public void Refresh()
    {
        var account = _account.Current;
        Name = account.Name;
        Avatar = account.AvatarEmoji;
        Mode = account.Mode;
        ServerUrl = account.ServerUrl;
    }

    private string _name = "小朋友";
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    private string _avatar = "🐯";
    public string Avatar
    {
        get => _avatar;
        set => SetProperty(ref _avatar, value);
    }

    private AccountMode _mode;
    public AccountMode Mode
    {
        get => _mode;
        set
        {
            if (SetProperty(ref _mode, value))
            {
                // ModeText and IsOffline are computed from Mode, so their changes must be raised here
                // or bindings keep the old text and the old connect/disconnect card.
                OnPropertyChanged(nameof(ModeText));
                OnPropertyChanged(nameof(IsOffline));
            }
        }
    }

    /// <summary>
    /// Any mode other than Offline counts as online.
    /// </summary>
    public string ModeText => Mode != AccountMode.Offline ? "在线" : "离线";

    private string _serverUrl = string.Empty;
    public string ServerUrl
    {
        get => _serverUrl;
        set => SetProperty(ref _serverUrl, value);
    }

    private string _serverUser = string.Empty;
    public string ServerUser
    {
        get => _serverUser;
        set => SetProperty(ref _serverUser, value);
    }

    private string _serverPin = string.Empty;
    public string ServerPin
    {
        get => _serverPin;
        set => SetProperty(ref _serverPin, value);
    }

    private string _status = string.Empty;
    public string Status
    {
        get => _status;
        set
        {
            if (SetProperty(ref _status, value))
            {
                // Keeps HasStatus in step with Status: an empty or null message hides the status
                // area.
                HasStatus = !string.IsNullOrEmpty(value);
            }
        }
    }

    private bool _hasStatus;
    public bool HasStatus
    {
        get => _hasStatus;
        set => SetProperty(ref _hasStatus, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    /// <summary>
    /// Like ModeText, its change is raised from the Mode setter.
    /// </summary>
    public bool IsOffline => Mode == AccountMode.Offline;

    public string VersionText => AppVersion.Display;

    public async Task SaveProfileAsync()
    {
        await _account.UpdateProfileAsync(Name, Avatar);
        Status = "资料已保存 ✓";
    }

    public async Task ConnectAsync()
    {
        if (string.IsNullOrWhiteSpace(ServerUrl))
        {
            Status = "请先填写服务器地址";
            return;
        }

        // A user name may be blank, but a password or pairing code is always required.
        if (string.IsNullOrWhiteSpace(ServerPin))
        {
            Status = "请填写密码或配对码";
            return;
        }

        IsBusy = true;
        Status = "正在连接家长服务器…";
        try
        {
            await _account.ConnectServerAsync(ServerUrl, ServerUser, ServerPin);
            // A blank user name means a pairing code was used, which the message reports as
            // read-only sync.
            Status = string.IsNullOrWhiteSpace(ServerUser)
                ? "已连接家长服务器 ✓（配对码模式，只读同步）"
                : "已连接家长服务器 ✓";
            // The password or code is cleared only after a successful connection; on failure it
            // stays for retry.
            ServerPin = string.Empty;
            Refresh();
            // Logged in: the live channel brings later server changes, as after start-up's login.
            ServiceProvider.Get<ILiveSyncService>().Start();
        }
        catch (Exception ex)
        {
            Status = "连接失败：" + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task DisconnectAsync()
    {
        IsBusy = true;
        Status = "正在切换到离线模式…";
        await _account.DisconnectAsync();
        Status = "已切换到离线模式，数据仅保存在本机";
        IsBusy = false;
        Refresh();
    }
}
