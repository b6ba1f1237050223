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
    /// <summary>Notes heard from one side: pan -1 is the left ear only, 0 both ears, 1 the right ear only.</summary>
    void PlayNotesAt(double pan, params IReadOnlyList<(double Freq, int Ms)> notes);
}
