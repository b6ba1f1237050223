using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Typing round: each word is spoken aloud, a correct entry advances automatically, and Submit
/// reveals the answer after a miss.
/// </summary>
public class TypingGameViewModel : BaseViewModel
{
    string _difficultyLabel = "中等";
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    string _currentWord = "cat";
    public string CurrentWord { get => _currentWord; set => SetProperty(ref _currentWord, value); }

    string _typedText = string.Empty;
    public string TypedText
    {
        get => _typedText;
        // Matching runs on every keystroke, so a correct word is accepted the moment it is
        // complete, without pressing submit.
        set { if (SetProperty(ref _typedText, value)) CheckMatch(); }
    }

    string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

    string _scoreText = "⭐ 0";
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }

    bool _isCorrect;
    public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    bool _isWrong;
    public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    string _feedbackText = string.Empty;
    public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }

    public bool HasFeedback => IsCorrect || IsWrong;

    bool _finished;
    /// <summary>
    /// NotFinished is computed, so its change must be raised here or bindings to it would stay
    /// stale.
    /// </summary>
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;

    string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    string _totalText = string.Empty;
    public string TotalText { get => _totalText; set => SetProperty(ref _totalText, value); }

    // ---- 词库（按难度）----
    static readonly Dictionary<GameDifficulty, List<string>> WordPool = new()
    {
        [GameDifficulty.Easy] = new List<string>
        { "cat","dog","sun","bus","red","pig","cow","fox","bee","owl","fish","star","book","ball","tree",
          "kite","duck","frog","lion","bear" },
        [GameDifficulty.Medium] = new List<string>
        { "apple","banana","tiger","zebra","rabbit","school","flower","pencil","orange","monkey","yellow",
          "purple","planet","rocket","cookie","window","garden","puppet" },
        [GameDifficulty.Hard] = new List<string>
        { "elephant","dinosaur","butterfly","computer","hamburger","strawberry","umbrella","pineapple",
          "kangaroo","helicopter","christmas","beautiful","telephone","vegetables","library","birthday" },
    };

    readonly Random _rnd = new();
    List<string> _deck = new();        // 本局抽到的单词牌
    GameDifficulty _difficulty = GameDifficulty.Medium;
    int _index;
    int _score;

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);

        // Any difficulty without its own word list falls back to the Medium words.
        var pool = (WordPool.ContainsKey(_difficulty) ? WordPool[_difficulty] : WordPool[GameDifficulty.Medium]);
        var cnt = DifficultyHelper.Rounds(_difficulty);

        // Shuffles by sorting on random keys; Take returns fewer words when Rounds exceeds the
        // pool size, and the progress text uses the deck's real count.
        _deck = pool.OrderBy(_ => _rnd.Next()).Take(cnt).ToList();
        _index = 0; _score = 0; Finished = false;
        UpdateScore();
        LoadWord();
    }

    void LoadWord()
    {
        // Clearing TypedText re-enters CheckMatch, which returns at once on the empty text, so the
        // reset never scores.
        IsCorrect = false; IsWrong = false; FeedbackText = string.Empty; TypedText = string.Empty;
        CurrentWord = _deck[_index];
        ProgressText = $"第 {_index + 1} / {_deck.Count} 个";
        Tts.SpeakAsync(CurrentWord, "en");
    }

    void CheckMatch()
    {
        // Once an answer is judged, further typing is ignored until the delayed Next loads a new
        // word, so one word cannot score twice.
        if (IsCorrect || IsWrong || Finished) return;
        // Surrounding spaces are ignored and case does not matter, so " Cat" matches "cat".
        var typed = (_typedText ?? string.Empty).Trim();
        if (typed.Length == 0) return;
        if (string.Equals(typed, _currentWord, StringComparison.OrdinalIgnoreCase))
        {
            IsCorrect = true; IsWrong = false; FeedbackText = "太棒了！🌟"; _score++;
            UpdateScore();
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            // The 550 ms pause lets the child see the praise before the next word; returning false
            // runs the timer once.
            Device.StartTimer(TimeSpan.FromMilliseconds(550), () => { Next(); return false; });
        }
    }

    // 用户主动"检查"（孩子拼错一次后测试点）
    public void Submit()
    {
        if (IsCorrect || IsWrong || Finished) return;
        // An empty entry only shows a hint and sets no flag, so the child can still try the same
        // word.
        if ((_typedText ?? string.Empty).Trim().Length == 0) { FeedbackText = "先试着打一打吧～"; IsWrong = false; IsCorrect = false; return; }
        IsWrong = true; IsCorrect = false; FeedbackText = "正确答案：" + _currentWord;
        ServiceProvider.Get<ISoundService>().PlayWrong();
        Tts.SpeakAsync(_currentWord, "en");
        // The wrong-answer pause is longer, 900 ms, so the correct spelling can be read and heard.
        Device.StartTimer(TimeSpan.FromMilliseconds(900), () => { Next(); return false; });
    }

    public void SpeakCurrent() => Tts.SpeakAsync(CurrentWord, "en");

    public void Next()
    {
        // Guards a late timer callback after the last word, which must not advance the index
        // again.
        if (Finished) return;
        _index++;
        if (_index >= _deck.Count)
        {
            Finished = true;
            var total = _deck.Count;
            ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.Typing, Difficulty = _difficulty, Score = _score, MaxScore = total,
                Date = DateTime.Now, Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            TotalText = $"共 {total} 个单词，打对 {_score} 个";
            // Full marks only when every dealt word was typed right, e.g. 5 of 5.
            ResultText = _score == total ? "🎉 全部打对啦！打字小高手！" : $"你打对了 {_score} 个单词，继续练习会更棒！";
            ServiceProvider.Get<ISoundService>().PlayWin();
        }
        else LoadWord();
    }

    public void Replay() => Start();

    void UpdateScore() => ScoreText = $"⭐ {_score}";

    public TypingGameViewModel() { }
}
