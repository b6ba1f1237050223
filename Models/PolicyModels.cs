namespace KidsSafeDesktop.Models;

/// <summary>
/// 透明政策页区段
/// </summary>
public sealed record PolicySection(string Index, string Emoji, string Title, string Body);

/// <summary>
/// SDK / 服务条目
/// </summary>
public sealed record SdkItem(
    string Name,
    string Provider,
    string Version,
    string Purpose,
    string DataCollected,
    string Control,
    string PolicyUrl,
    bool Included = true);
