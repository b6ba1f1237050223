namespace KidsSafeDesktop.Services;

/// <summary>提示音：点击 / 答对 / 答错 / 胜利，以及任意音符序列。</summary>
public interface ISoundService
{
    void PlayClick();
    void PlayCorrect();
    void PlayWrong();
    void PlayWin();
    /// <summary>Takes notes as written, e.g. PlayNotes((740, 80), (988, 90)), or a ready list.</summary>
    void PlayNotes(params IReadOnlyList<(double Freq, int Ms)> notes);
}
