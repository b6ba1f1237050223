using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>账号管理（离线优先）。
/// 孩子界面保持极简，所有联网操作都由家长在家长页触发。
/// 本实现：设备 ID + 设备人设（昵称/头像）+ 连接状态；服务器模式下映射到后端账号。</summary>
public class AccountService : IAccountService
{
    const string AccountKey = "kids_account_v1";
    static readonly string[] Avatars = { "🐯", "🐰", "🐻", "🐼", "🦁", "🐸", "🐥", "🐨", "🦊", "🐶", "🐱", "🐵" };

    readonly ISettingsService _settings;
    readonly IServerSyncService _sync;

    /// <summary>Built from settings on every read: onboarding, the Home rename and the dashboard's
    /// login write them directly.</summary>
    public UserAccount Current
    {
        get
        {
            var s = _settings.Current;
            // Remote mode needs the flag, an address and a token together; missing any one gives
            // offline mode.
            var remote = s.ServerEnabled && !string.IsNullOrWhiteSpace(s.ServerUrl) && !string.IsNullOrWhiteSpace(s.ServerToken);
            return new UserAccount
            {
                Id = s.AccountId,
                Name = string.IsNullOrWhiteSpace(s.Nickname) ? "小朋友" : s.Nickname,
                AvatarEmoji = string.IsNullOrWhiteSpace(s.AvatarEmoji) ? "🐯" : s.AvatarEmoji,
                Mode = remote ? AccountMode.Remote : AccountMode.Offline,
                ServerUrl = s.ServerUrl
            };
        }
    }
    public bool IsOffline => Current.Mode == AccountMode.Offline;

    public event EventHandler? Changed;

    public AccountService(ISettingsService settings, IServerSyncService sync)
    {
        _settings = settings;
        _sync = sync;
    }

    public async Task EnsureAccountAsync()
    {
        var s = _settings.Current;
        // An ID is only created on first run; later calls just announce Current to listeners.
        if (string.IsNullOrEmpty(s.AccountId))
        {
            // The ID is the first 8 hex digits of a GUID without dashes.
            s.AccountId = Guid.NewGuid().ToString("N").Substring(0, 8);
            if (string.IsNullOrWhiteSpace(s.AvatarEmoji))
                s.AvatarEmoji = Avatars[Math.Abs(StableHash(s.Nickname)) % Avatars.Length];
            await _settings.SaveAsync();
        }
        Hydrate();
    }

    public async Task ConnectServerAsync(string url, string username, string secret)
    {
        var s = _settings.Current;
        s.ServerUrl = url.Trim();
        s.ServerEnabled = true;
        // The server address is saved before login; if login fails it is switched off again and
        // the sync status is thrown as the error.
        await _settings.SaveAsync();

        var ok = await _sync.LoginAsync(username, secret);
        if (!ok)
        {
            s.ServerEnabled = false;
            await _settings.SaveAsync();
            Hydrate();
            throw new InvalidOperationException(_sync.Status);
        }
        // 连上后先拉一次游戏服的成绩/字母，让界面立刻有报告数据
        await _sync.PullAsync();
        Hydrate();
    }

    public async Task DisconnectAsync()
    {
        var s = _settings.Current;
        s.ServerEnabled = false;
        // Clearing the token alone is enough for Current to report offline mode.
        s.ServerToken = string.Empty;
        await _settings.SaveAsync();
        Hydrate();
    }

    public async Task UpdateProfileAsync(string name, string avatar)
    {
        var s = _settings.Current;
        s.Nickname = string.IsNullOrWhiteSpace(name) ? "小朋友" : name.Trim();
        // Names are cut to 8 characters; an empty name becomes the default nickname.
        if (s.Nickname.Length > 8) s.Nickname = s.Nickname.Substring(0, 8);
        s.AvatarEmoji = string.IsNullOrWhiteSpace(avatar) ? "🐯" : avatar;
        await _settings.SaveAsync();
        Hydrate();
    }

    void Hydrate() => Changed?.Invoke(this, EventArgs.Empty);

    static int StableHash(string s)
    {
        unchecked
        {
            var h = 0;
            // Base-31 rolling hash that may overflow in the unchecked block; masking off the sign
            // bit keeps the result non-negative.
            foreach (var c in s) h = h * 31 + c;
            return h & 0x7fffffff;
        }
    }
}
