/*
 * Defines the init-only data shapes for the learning galleries: picture-word cards, pinyin cards
 * and poems. The two card types only carry strings plus an image check. Poem builds its display
 * and speech text from Lines. Its emoji and accent colour are looked up through PoemData using
 * Category, so Category must be a value those lookups know.
 */
using Microsoft.Maui.Graphics;
using System.Linq;
using Color = Microsoft.Maui.Graphics.Color;

namespace KidsSafeDesktop.Models;

/// <summary>带图图库中的一张卡片。</summary>
public class PictureWordCard
{
    public string Emoji { get; init; } = string.Empty;
    public string Word { get; init; } = string.Empty;
    public string Image { get; init; } = string.Empty;

    /// <summary>
    /// True only when Image is neither null nor empty; because Image defaults to an empty string, a
    /// card created without setting Image reports false.
    /// </summary>
    public bool HasImage => !string.IsNullOrEmpty(Image);
}

/// <summary>带拼音卡片图库中的一张卡片。</summary>
public class PinyinCard
{
    public string Emoji { get; init; } = string.Empty;
    public string Word { get; init; } = string.Empty;
    public string Pinyin { get; init; } = string.Empty;
    public string Image { get; init; } = string.Empty;

    /// <summary>
    /// Same rule as the picture card: an unset Image defaults to empty, so HasImage is false.
    /// </summary>
    public bool HasImage => !string.IsNullOrEmpty(Image);
}

/// <summary>中文诗词资源。</summary>
public sealed class Poem
{
    public string Title { get; init; } = string.Empty;
    public string Author { get; init; } = string.Empty;
    public string Dynasty { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array so Preview and SpeakText can join it without a null check; with
    /// zero lines Preview still returns just "……".
    /// </summary>
    public string[] Lines { get; init; } = System.Array.Empty<string>();
    /// <summary>
    /// Key passed to PoemData.EmojiOf and PoemData.ColorOf; ColorOf's result is parsed by
    /// Color.FromArgb, so it must be a colour string that method accepts.
    /// </summary>
    public string Category { get; init; } = string.Empty;
    public string[] Notes { get; init; } = System.Array.Empty<string>();
    public string Translation { get; init; } = string.Empty;
    public string Appreciation { get; init; } = string.Empty;

    /// <summary>朝代 · 作者，如「唐 · 李白」。</summary>
    public string AuthorLine => Dynasty + " · " + Author;

    /// <summary>分类 emoji。</summary>
    public string Emoji => PoemData.EmojiOf(Category);

    /// <summary>分类主题色。</summary>
    public Color Accent => Color.FromArgb(PoemData.ColorOf(Category));

    /// <summary>折叠时露出的摘要：卡片内只放前两句，减少信息噪音。</summary>
    public string Preview => string.Join("，", Lines.Take(2)).TrimEnd('。', '，') + "……";

    /// <summary>朗读时拼出的完整文本：标题 + 作者 + 全文。</summary>
    public string SpeakText => Title + "，" + Author + "。" + string.Join("，", Lines);
}
