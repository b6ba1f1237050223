using System.Text.Json.Serialization;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Models;

public class TextbookShelf
{
    [JsonPropertyName("ok")] public bool Ok { get; set; }
    [JsonPropertyName("subjects")] public List<TextbookSubject> Subjects { get; set; } = new();
    [JsonPropertyName("editions")] public List<TextbookEdition> Editions { get; set; } = new();
    [JsonPropertyName("total")] public int Total { get; set; }
    [JsonPropertyName("current")] public int Current { get; set; }

    /// <summary>磁贴角标（跨课程总年级数）。</summary>
    public int GradeCount =>
        Editions.SelectMany(e => e.Books).Select(b => b.Grade).Distinct().Count();
}

/// <summary>一张教材磁贴（对应服务端一册）。</summary>
public class TextbookTile
{
    /// <summary>
    /// Defaults to an empty Textbook, so the pass-through properties below always have a book to
    /// read and never dereference null.
    /// </summary>
    public Textbook Book { get; init; } = new();
    public string Title => Book.Title;
    public string SubTitle => Book.SubTitle;
    public bool IsLegacy => Book.Legacy;
    public ImageSource? Cover { get; init; }
}
