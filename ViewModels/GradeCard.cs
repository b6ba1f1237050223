using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.ViewModels;

/// <summary>某个年级可选的数学内容。</summary>
public class GradeCard
{
    public MathGrade Grade { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Emoji { get; init; } = "📘";
    public string Desc { get; init; } = string.Empty;
    /// <summary>
    /// Hex colour string rather than a Color value, left for the view to convert.
    /// </summary>
    public string Color { get; init; } = "#29B6F6";
}
