namespace KidsSafeDesktop.Models;

/// <summary>
/// 选择题选项
/// </summary>
public class ChoiceOption
{
    public string Display { get; }
    public bool IsAnswer { get; }
    public double FontSize { get; }

    /// <summary>
    /// The font size defaults to 30 when the caller passes none; all values are fixed after
    /// construction.
    /// </summary>
    public ChoiceOption(string display, bool isAnswer, double fontSize = 30)
    {
        Display = display;
        IsAnswer = isAnswer;
        FontSize = fontSize;
    }
}
