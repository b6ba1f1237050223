namespace KidsSafeDesktop.Models;

/// <summary>
/// Grade and Category are set per word; Category holds the same text as EnglishCategory.Name.
/// </summary>
public class EnglishWord
{
    public string Word { get; init; } = string.Empty;
    public string Meaning { get; init; } = string.Empty;
    public string Emoji { get; init; } = string.Empty;
    public string Phonetic { get; init; } = string.Empty;
    public EnglishGrade Grade { get; init; }
    public string Category { get; init; } = string.Empty;
}

/// <summary>
/// Words default to an empty list, never null.
/// </summary>
public class EnglishCategory
{
    public string Name { get; init; } = string.Empty;
    public List<EnglishWord> Words { get; init; } = new();
}
