using System.Collections.ObjectModel;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// One picture choice in a round. Word is the spoken target word, shared by all options in the
/// round, and IsAnswer marks the correct picture.
/// </summary>
public class ListenOption : BaseViewModel
{
    public string Emoji { get; }
    public string Word { get; }
    public bool IsAnswer { get; }

    public ListenOption(string emoji, string word, bool isAnswer)
    {
        Emoji = emoji;
        Word = word;
        IsAnswer = isAnswer;
    }
}

public class ListenGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<PictureWordCard> _deck = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private PictureWordCard _current = new();
    private int _index = 0;
    private int _score = 0;
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    public ObservableCollection<ListenOption> Options { get; } = new();

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
    private string _scoreText = "⭐ 0";
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }
    private bool _isCorrect;
    public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }
    private bool _isWrong;
    public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }
    private string _difficultyLabel = "中等";
    
    private string _feedbackText = string.Empty;
    public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }
    public bool HasFeedback => IsCorrect || IsWrong;
    private bool _finished;
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;
    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);
        _deck.Clear();
        int rounds = DifficultyHelper.Rounds(_difficulty);
        // Draws a random set of distinct cards. If WordCards has fewer cards than Rounds, the deck
        // is just shorter, and MaxScore follows _deck.Count.
        _deck.AddRange(GamesData.WordCards.OrderBy(_ => _rnd.Next()).Take(rounds));
        _index = 0;
        _score = 0;
        Finished = false;
        UpdateScore();
        LoadRound();
    }

    private void LoadRound()
    {
        IsCorrect = false;
        IsWrong = false;
        FeedbackText = string.Empty;
        // An empty deck would make this index out of range, so Start needs at least one word card.
        _current = _deck[_index];
        ProgressText = $"第 {_index + 1} / {_deck.Count} 题";

        int optionCount = DifficultyHelper.OptionCount(_difficulty);
        // Wrong choices come from other cards with different emojis, taken once each, so the
        // correct picture never appears twice. With too few distinct emojis the round shows fewer
        // than OptionCount choices.
        var others = GamesData.WordCards.Where(c => c.Emoji != _current.Emoji)
                                        .Select(c => c.Emoji).Distinct()
                                        .OrderBy(_ => _rnd.Next()).Take(optionCount - 1);
        var emojis = new List<string> { _current.Emoji };
        emojis.AddRange(others);
        var shuffled = emojis.OrderBy(_ => _rnd.Next()).ToList();

        Options.Clear();
        foreach (var em in shuffled)
            Options.Add(new ListenOption(em, _current.Word, em == _current.Emoji));

        // Speech is started without waiting for it, so the round appears at once. Errors from the
        // task are not observed here.
        _ = SpeakAsync(_current.Word);
    }

    /// <summary>点击某个图片选项，返回 true 表示答对了。</summary>
    public bool Submit(ListenOption option)
    {
        // Once answered correctly, further taps still report success but do not add score again.
        // Wrong taps only give feedback and replay the word, with no penalty.
        if (IsCorrect) return true;

        var sound = ServiceProvider.Get<ISoundService>();
        if (option.IsAnswer)
        {
            IsCorrect = true;
            IsWrong = false;
            FeedbackText = "真棒！🌟";
            _score++;
            UpdateScore();
            sound.PlayCorrect();
            _ = SpeakAsync("真棒");
            return true;
        }
        else
        {
            IsWrong = true;
            IsCorrect = false;
            FeedbackText = "再听一次～";
            sound.PlayWrong();
            _ = SpeakAsync(_current.Word);
            return false;
        }
    }

    /// <summary>再听一次当前题目的发音。</summary>
    public void SpeakCurrent() => _ = SpeakAsync(_current.Word);

    /// <summary>
    /// Calling Next moves on whether or not the current round was answered; a skipped round simply
    /// scores nothing.
    /// </summary>
    public void Next()
    {
        _index++;
        if (_index >= _deck.Count)
        {
            Finished = true;
            bool rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.Listen,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = rec ? $"🎉 新纪录！你答对了 {_score} 个！" : $"你答对了 {_score} 个，一共 {_deck.Count} 题！";
            ServiceProvider.Get<ISoundService>().PlayWin();
            return;
        }
        LoadRound();
    }

    public void Replay() => Start();

    private static Task SpeakAsync(string text) => Tts.SpeakAsync(text, null);

    private void UpdateScore() => ScoreText = $"⭐ {_score}";
}
