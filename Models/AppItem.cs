namespace KidsSafeDesktop.Models;

public class AppItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string AccentColor { get; set; } = "#4C8BF5";
    public string Emoji { get; set; } = "⭐";       // 图标占位

    /// <summary>目标包名（用于判定同一应用，如 getLaunchIntentForPackage）</summary>
    public string? PackageName { get; set; }
    /// <summary>Android 启动体（如 "activity:com.pkg.Cls" / "action:android.intent.action.CALL"），便于未白单还原系统应用</summary>
    public string? LaunchTarget { get; set; }

    /// <summary>
    /// Icon and HasIcon are runtime-only and are rebuilt after deserialisation, since an
    /// ImageSource cannot be stored as JSON.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public global::Microsoft.Maui.Controls.ImageSource? Icon { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasIcon => Icon is not null;

    /// <summary>同一应用判定：优先 packageName，其次 launchTarget（区分系统应用/拨号/信息），最后才退 id。
    /// 注意：同一 packageName 多个启动体（如 设置 / 微信的多个 activity）都算「同一应用」。</summary>
    public bool SameAs(AppItem other) =>
        (!string.IsNullOrEmpty(PackageName) && PackageName == other.PackageName) ||
        (!string.IsNullOrEmpty(LaunchTarget) && LaunchTarget == other.LaunchTarget) ||
        Id == other.Id;
}
