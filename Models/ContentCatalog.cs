namespace KidsSafeDesktop.Models;

/// <summary>
/// One record serves several media kinds, so most fields are optional; arrays default to empty
/// rather than null, so callers can enumerate them without checks.
/// </summary>
public class ContentItem
{
    public string Id { get; set; } = string.Empty;
    public MediaKind Kind { get; set; }
    public string GroupKey { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🎵";
    public ContentItemSource Source { get; set; }
    public string Desc { get; set; } = string.Empty;
    public string Color { get; set; } = "#FF8A65";
    public string Hint { get; set; } = string.Empty;
    public string[] Lines { get; set; } = System.Array.Empty<string>();
    public string Locale { get; set; } = "zh";
    public string[] NarrationLines { get; set; } = System.Array.Empty<string>();
    public string[] Body { get; set; } = System.Array.Empty<string>();
    public string[] Tags { get; set; } = System.Array.Empty<string>();
    /// <summary>
    /// Null means the item has no built-in audio kind; FileName and AudioUrl may also be null.
    /// </summary>
    public KidsAudioKind? AudioKind { get; set; }
    public string? FileName { get; set; }
    public string? AudioUrl { get; set; }
    public bool Loop { get; set; }
    public string? VideoUrl { get; set; }
    public string? VideoFileName { get; set; }
}

/// <summary>
/// Key is what ContentItem.GroupKey refers to; Items is never null by default but may be empty.
/// </summary>
public class ContentGroup
{
    public string Key { get; set; } = string.Empty;
    public MediaKind Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Emoji { get; set; } = "🎵";
    public string Color { get; set; } = "#FF8A65";
    public string Desc { get; set; } = string.Empty;
    public List<ContentItem> Items { get; set; } = new();
}
