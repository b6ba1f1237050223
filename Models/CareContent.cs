namespace KidsSafeDesktop.Models;

/// <summary>
/// 一种「心情」。
/// Hex 是情绪卡的背景色。
/// </summary>
public class MoodKind
{
    public string Id { get; init; } = string.Empty;
    public string Emoji { get; init; } = "🙂";
    public string Label { get; init; } = string.Empty;
    public string Hint { get; init; } = string.Empty;
    /// <summary>
    /// Hex must be a colour string Color.FromArgb can read, such as "#FFD54F"; every read of Color
    /// parses it again.
    /// </summary>
    public string Hex { get; init; } = "#FFD54F";

    /// <summary>把十六进制转成 Color。</summary>
    public Microsoft.Maui.Graphics.Color Color => Microsoft.Maui.Graphics.Color.FromArgb(Hex);
}

/// <summary>孩子记下的一次心情。</summary>
public class MoodEntry
{
    /// <summary>
    /// Looked up on every read from MoodId, so changing MoodId changes Mood; what an unknown id
    /// gives depends on CareCatalog.MoodOf.
    /// </summary>
    public MoodKind Mood => CareCatalog.MoodOf(MoodId);
    /// <summary>
    /// Date and Time are kept as plain strings, so sorting or comparing them is by text, not by
    /// time.
    /// </summary>
    public string Date { get; set; } = string.Empty;
    public string MoodId { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
}

/// <summary>
/// 一课「心动了」的认知内容，讲解分成几个区块。
/// </summary>
public class CareLesson
{
    public string Id { get; init; } = string.Empty;
    public string Emoji { get; init; } = "💗";
    public string Title { get; init; } = string.Empty;
    public string Subtitle { get; init; } = string.Empty;

    /// <summary>kids 或 parents。</summary>
    public string Audience { get; init; } = "kids";

    public string Tag { get; init; } = string.Empty;
    public int Minutes { get; init; } = 3;

    /// <summary>放在讲解顶上的那一句「要带走的话」。</summary>
    public string KeyLine { get; init; } = string.Empty;

    /// <summary>
    /// Sections are shown in array order; empty by default, so a lesson with no sections has only
    /// its KeyLine.
    /// </summary>
    public (string Label, string Text)[] Sections { get; init; } = System.Array.Empty<(string, string)>();

    /// <summary>
    /// Any Audience other than exactly "parents", including a misspelling, counts as for children.
    /// </summary>
    public bool ForParents => Audience == "parents";
    /// <summary>
    /// With Tag "安全" and Minutes 3 this gives "安全 · 约 3 分钟".
    /// </summary>
    public string MetaText => $"{Tag} · 约 {Minutes} 分钟";
    public string AudienceText => ForParents ? "给家长" : "给孩子";
}

/// <summary>一条产品里自带的求助入口。</summary>
public class HelpChannel
{
    public string Emoji { get; init; } = "📞";
    public string Name { get; init; } = string.Empty;
    public string Number { get; init; } = string.Empty;
    public string When { get; init; } = string.Empty;

    /// <summary>true 表示紧急热线。</summary>
    public bool Urgent { get; init; }
}
