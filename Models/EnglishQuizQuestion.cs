namespace KidsSafeDesktop.Models;

public class EnglishQuizQuestion
{
    /// <summary>
    /// Must be set at construction; the null! default only satisfies the compiler.
    /// </summary>
    public EnglishWord Word { get; init; } = null!;
    public List<string> Options { get; init; } = new();
    public int CorrectIndex { get; init; }
    /// <summary>
    /// -1 means nothing has been chosen yet.
    /// </summary>
    public int Chosen { get; set; } = -1;
    public bool Answered { get; set; }
    /// <summary>
    /// Stays false until Answered is set, even if Chosen happens to equal CorrectIndex.
    /// </summary>
    public bool IsCorrect => Answered && Chosen == CorrectIndex;
}
