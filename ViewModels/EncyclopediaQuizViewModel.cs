namespace KidsSafeDesktop.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.Helpers;

/// <summary>百科问答选项。</summary>
public class EncyclopediaOption : BaseViewModel
{
    public string Text { get; }
    public bool IsAnswer { get; }
    public EncyclopediaOption(string text, bool isAnswer) { Text = text; IsAnswer = isAnswer; }
}

/// <summary>幼儿百科问答玩法逻辑。</summary>
public class EncyclopediaQuizViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<EncyclopediaQuestion> _deck = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    /// <summary>
    /// Starts as an empty question so SpeakQuestion and Submit have an object before the first
    /// Start.
    /// </summary>
    private EncyclopediaQuestion _current = new();
    private int _index;
    private int _score;
    private bool _isCorrect;
    private bool _isWrong;
    private bool _finished;
    private string _questionEmoji = "📚";
    private string _questionText = string.Empty;
    private string _category = string.Empty;
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";
    private string _feedbackText = string.Empty;
    private string _explainText = string.Empty;
    private string _resultText = string.Empty;

    /// <summary>本轮选项。</summary>
    public ObservableCollection<EncyclopediaOption> Options { get; } = new();

    /// <summary>难度名称。</summary>
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    /// <summary>题目 Emoji。</summary>
    public string QuestionEmoji { get => _questionEmoji; set => SetProperty(ref _questionEmoji, value); }

    /// <summary>题目文本。</summary>
    public string QuestionText { get => _questionText; set => SetProperty(ref _questionText, value); }

    /// <summary>题目分类。</summary>
    public string Category { get => _category; set => SetProperty(ref _category, value); }

    /// <summary>进度文本。</summary>
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

    /// <summary>得分文本。</summary>
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }

    /// <summary>答对状态。</summary>
    public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    /// <summary>答错状态。</summary>
    public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    /// <summary>反馈文本。</summary>
    public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }

    /// <summary>知识点解析。</summary>
    public string ExplainText { get => _explainText; set => SetProperty(ref _explainText, value); }

    /// <summary>是否显示反馈区。</summary>
    public bool HasFeedback => IsCorrect || IsWrong;

    /// <summary>是否已结束。</summary>
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }

    /// <summary>未结束。</summary>
    public bool NotFinished => !_finished;

    /// <summary>结算卡结果文案。</summary>
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    /// <summary>开始一局游戏。</summary>
    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);
        _deck.Clear();
        int rounds = DifficultyHelper.Rounds(_difficulty);
        // A random shuffle takes up to Rounds distinct questions; if the bank is smaller, the deck
        // is shorter and progress and MaxScore use the real deck size.
        _deck.AddRange(EncyclopediaData.Questions.OrderBy(_ => _rnd.Next()).Take(rounds));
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
            Options.Add(new EncyclopediaOption(text, isAnswer));
        }

        // 进入新题后自动朗读题目，方便小朋友听题作答
        Tts.SpeakAsync(_current.Question, "zh");
    }

    /// <summary>提交答案，返回是否正确。</summary>
    public bool Submit(EncyclopediaOption option)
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
            IsWrong = false;
            FeedbackText = "答对啦！🌟";
            ExplainText = "💡 " + _current.Explain;
            _score++;
            UpdateScore();
            sound.PlayCorrect();
            Tts.SpeakAsync("真棒", "zh");
            return true;
        }

        IsWrong = true;
        IsCorrect = false;
        FeedbackText = "再想想～";
        // The explanation is shown on wrong answers too, so the child learns the fact even before
        // getting it right.
        ExplainText = "💡 " + _current.Explain;
        sound.PlayWrong();
        return false;
    }

    /// <summary>朗读当前题目。</summary>
    public void SpeakQuestion() => Tts.SpeakAsync(_current.Question, "zh");

    /// <summary>下一题；局结束则显示结算。</summary>
    public void Next()
    {
        _index++;
        // Ending compares with the deck size, not Rounds, matching a deck cut short by a small
        // question bank.
        if (_index >= _deck.Count)
        {
            Finished = true;
            bool newRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.EncyclopediaQuiz,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = newRecord
                ? $"🎉 新纪录！你答对了 {_score} 题百科知识！"
                : $"你答对了 {_score} 题，一共 {_deck.Count} 题！真是个小学问家！";
            ServiceProvider.Get<ISoundService>().PlayWin();
            return;
        }
        LoadRound();
    }

    /// <summary>复玩（重新开始）。</summary>
    public void Replay() => Start();

    private void UpdateScore()
    {
        ScoreText = $"⭐ {_score}";
    }
}
