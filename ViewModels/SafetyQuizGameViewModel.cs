namespace KidsSafeDesktop.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.Helpers;

/// <summary>安全问答选项。</summary>
public class SafetyOption : BaseViewModel
{
    public string Text { get; }
    public bool IsAnswer { get; }
    public SafetyOption(string text, bool isAnswer) { Text = text; IsAnswer = isAnswer; }
}

/// <summary>安全小问答玩法逻辑：题目来自 SafetyQuizData。</summary>
public class SafetyQuizGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<SafetyQuizQuestion> _deck = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    /// <summary>
    /// Starts as an empty question so SpeakQuestion and Submit have an object before the first
    /// Start.
    /// </summary>
    private SafetyQuizQuestion _current = new();
    private int _index;
    private int _score;
    private bool _isCorrect;
    private bool _isWrong;
    private bool _finished;
    private string _questionEmoji = "🛡️";
    private string _questionText = string.Empty;
    private string _category = string.Empty;
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";
    private string _feedbackText = string.Empty;
    private string _explainText = string.Empty;
    private string _resultText = string.Empty;

    /// <summary>本题选项。</summary>
    public ObservableCollection<SafetyOption> Options { get; } = new();

    /// <summary>难度名称。</summary>
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    /// <summary>题目 Emoji。</summary>
    public string QuestionEmoji { get => _questionEmoji; set => SetProperty(ref _questionEmoji, value); }

    /// <summary>题目文本。</summary>
    public string QuestionText { get => _questionText; set => SetProperty(ref _questionText, value); }

    /// <summary>题目分类（如 交通安全）。</summary>
    public string Category { get => _category; set => SetProperty(ref _category, value); }

    /// <summary>进度文本（「第 n / m 题」，RewardWatcher 从中读出总题数）。</summary>
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

    /// <summary>得分文本；页面不显示，RewardWatcher 按它算星星。</summary>
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }

    /// <summary>答对状态。</summary>
    public bool IsCorrect
    {
        get => _isCorrect;
        set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); }
    }

    /// <summary>反馈文本。</summary>
    public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }

    /// <summary>为什么这样做才安全。</summary>
    public string ExplainText { get => _explainText; set => SetProperty(ref _explainText, value); }

    /// <summary>是否显示反馈区（答对或答错后）。</summary>
    public bool HasFeedback => _isCorrect || _isWrong;

    /// <summary>是否已结束。</summary>
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }

    /// <summary>未结束。</summary>
    public bool NotFinished => !_finished;

    /// <summary>结算卡结果文案。</summary>
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    private void SetWrong(bool value)
    {
        if (_isWrong == value) return;
        _isWrong = value;
        OnPropertyChanged(nameof(HasFeedback));
    }

    /// <summary>开始一局：按难度取题数，随机抽题。</summary>
    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);
        _deck.Clear();
        int rounds = DifficultyHelper.Rounds(_difficulty);
        // A random shuffle takes up to Rounds distinct questions; a smaller bank gives a shorter
        // deck, and progress and MaxScore use the real deck size.
        _deck.AddRange(SafetyQuizData.Questions.OrderBy(_ => _rnd.Next()).Take(rounds));
        _index = 0;
        _score = 0;
        Finished = false;
        UpdateScore();
        LoadRound();
    }

    private void LoadRound()
    {
        IsCorrect = false;
        SetWrong(false);
        FeedbackText = string.Empty;
        ExplainText = string.Empty;
        // An empty deck would make this index fail, so Start needs at least one question.
        _current = _deck[_index];
        QuestionEmoji = _current.Emoji;
        QuestionText = _current.Question;
        Category = _current.Category;
        ProgressText = $"第 {_index + 1} / {_deck.Count} 题";
        // Each option keeps its answer flag before shuffling, so CorrectIndex stays tied to the
        // right text after reordering.
        var options = _current.Options
            .Select((text, i) => (text, isAnswer: i == _current.CorrectIndex))
            .OrderBy(_ => _rnd.Next())
            .ToList();
        Options.Clear();
        foreach (var (text, isAnswer) in options)
        {
            Options.Add(new SafetyOption(text, isAnswer));
        }

        // 进入新题后自动朗读题目和选项，不认字的小朋友也能听题作答
        SpeakQuestion();
    }

    /// <summary>提交答案，返回是否正确。答错可以再选，但只有第一次就选对的题才得分。</summary>
    public bool Submit(SafetyOption option)
    {
        // Once answered correctly, extra taps neither add score nor replay sounds.
        if (IsCorrect)
        {
            return true;
        }

        ISoundService sound = ServiceProvider.Get<ISoundService>();
        if (option.IsAnswer)
        {
            IsCorrect = true;
            // The page lets a wrong pick be retried until the right one is found; only a first-try
            // answer scores, so the score still says how many questions the child knew.
            bool firstTry = !_isWrong;
            SetWrong(false);
            FeedbackText = firstTry ? "答对啦！🌟" : "找到啦！记住哦～";
            ExplainText = "💡 " + _current.Explain;
            if (firstTry)
            {
                _score++;
                UpdateScore();
            }
            sound.PlayCorrect();
            _ = Tts.SpeakAsync((firstTry ? "真棒。" : string.Empty) + _current.Explain, "zh");
            return true;
        }

        SetWrong(true);
        FeedbackText = "再想想～";
        // The explanation shows on a wrong answer too, so the child learns the safe way at once.
        ExplainText = "💡 " + _current.Explain;
        sound.PlayWrong();
        return false;
    }

    /// <summary>朗读当前题目和选项。</summary>
    public void SpeakQuestion()
    {
        var text = _current.Question;
        if (Options.Count > 0)
        {
            // A question already ending in a mark gets no extra stop before the options.
            if (text.Length > 0 && "。？！?!".IndexOf(text[^1]) < 0) text += "。";
            text += string.Join("；", Options.Select(o => o.Text));
        }
        _ = Tts.SpeakAsync(text, "zh");
    }

    /// <summary>下一题；最后一题之后结算并记入排行榜。</summary>
    public void Next()
    {
        // Finished games ignore a stray Next so the score is recorded once.
        if (Finished) return;
        _index++;
        if (_index >= _deck.Count)
        {
            Finished = true;
            bool newRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.SafetyQuiz,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = newRecord
                ? $"🎉 新纪录！你答对了 {_score} 道安全题！"
                : $"你答对了 {_score} 题，一共 {_deck.Count} 题！你是安全小卫士！";
            ServiceProvider.Get<ISoundService>().PlayWin();
            return;
        }
        LoadRound();
    }

    /// <summary>再玩一次。</summary>
    public void Replay() => Start();

    private void UpdateScore()
    {
        ScoreText = $"⭐ {_score}";
    }
}
