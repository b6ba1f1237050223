namespace KidsSafeDesktop.Models;

/// <summary>账号模式：离线（只在本机）或已连上家长服务器。</summary>
public enum AccountMode
{
    Offline,
    Remote,
}

/// <summary>
/// 当前设备上的孩子账号。AccountService rebuilds it from ChildSettings, so it is a snapshot and
/// changing it does not save anything.
/// </summary>
public class UserAccount
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = "小朋友";
    public string AvatarEmoji { get; set; } = "🐯";
    public AccountMode Mode { get; set; }
    public string ServerUrl { get; set; } = string.Empty;
}
