namespace KidsSafeDesktop.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

/// <summary>数字选项。</summary>
public class NumberOption : BaseViewModel
{
    public int Number { get; }
    public bool IsAnswer { get; }
    public NumberOption(int number, bool isAnswer)
    {
        Number = number;
        IsAnswer = isAnswer;
    }
}

/// <summary>数一数玩法逻辑。</summary>
public class CountingGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private int _target;
    private int _roundIndex;
    private int _rounds;
    private int _score;
    private bool _isCorrect;
    private bool _isWrong;
    private bool _finished;
    private string _emojiRow = string.Empty;
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";
    private string _feedbackText = string.Empty;
    private string _resultText = string.Empty;

    /// <summary>数字选项。</summary>
    public ObservableCollection<NumberOption> Options { get; } = new();

    /// <summary>难度名称。</summary>
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    /// <summary>习题行 Emoji。</summary>
    public string EmojiRow { get => _emojiRow; set => SetProperty(ref _emojiRow, value); }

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
        _rounds = DifficultyHelper.Rounds(_difficulty);
        _roundIndex = 0;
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
        // Target is 1..MaxCount inclusive, and the emoji row repeats one emoji that many times.
        int max = DifficultyHelper.MaxCount(_difficulty);
        _target = _rnd.Next(1, max + 1);
        string emoji = GamesData.CountingEmojis[_rnd.Next(GamesData.CountingEmojis.Count)];
        EmojiRow = string.Join("  ", Enumerable.Repeat(emoji, _target));
        ProgressText = $"第 {_roundIndex + 1} / {_rounds} 题";

        // 构造选项集
        var optSet = new List<int> { _target };
        // Distinct random values are drawn until OptionCount is reached; this only ends if
        // OptionCount is no more than MaxCount, since values come from 1..max.
        while (optSet.Count < DifficultyHelper.OptionCount(_difficulty))
        {
            int v = _rnd.Next(1, max + 1);
            if (!optSet.Contains(v))
            {
                optSet.Add(v);
            }
        }
        // Ordering by a random key shuffles, so the answer is not always first.
        optSet = optSet.OrderBy(_ => _rnd.Next()).ToList();
        Options.Clear();
        foreach (int v in optSet)
        {
            Options.Add(new NumberOption(v, v == _target));
        }
    }

    /// <summary>提交答案，返回是否正确。</summary>
    public bool Submit(NumberOption option)
    {
        // After a correct answer further taps are ignored, so the score rises at most once per
        // round.
        if (IsCorrect)
        {
            return true; // 已答对则忽略
        }

        if (option.IsAnswer)
        {
            IsCorrect = true;
            IsWrong = false;
            FeedbackText = "数得真对！🌟";
            _score++;
            UpdateScore();
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            return true;
        }

        // A wrong answer can be followed by more tries; only the first correct tap scores.
        IsWrong = true;
        IsCorrect = false;
        FeedbackText = "再数一数～";
        ServiceProvider.Get<ISoundService>().PlayWrong();
        return false;
    }

    /// <summary>下一题；局结束则显示结算。</summary>
    public void Next()
    {
        // Next is expected after each round; when the index passes the round count it records once
        // and shows the result instead of loading.
        _roundIndex++;
        if (_roundIndex >= _rounds)
        {
            Finished = true;
            bool newRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.Counting,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _rounds,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = newRecord
                ? $"🎉 新纪录！你答对了 {_score} 题！"
                : $"你答对了 {_score} 题，一共 {_rounds} 题！";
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
