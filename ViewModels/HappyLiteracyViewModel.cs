using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// 幼儿识字启蒙游戏：看汉字，选择对应的表情符号。
/// 一轮的汉字数由难度决定，选对计分。
/// </summary>
public class HappyLiteracyViewModel : BaseViewModel
{
    /// <summary>
    /// One generator shared by deck, distractor and option shuffles; OrderBy with a random key
    /// gives a shuffle where each key is drawn once per element.
    /// </summary>
    private readonly Random _rnd = new();

    private readonly List<PictureWordCard> _deck = new();
    private int _index;
    private int _score;
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private string _questionWord = "猫";
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";

    private bool _isCorrect;
    private bool _isWrong;
    private string _feedbackText = string.Empty;

    private bool _finished;
    private string _resultText = string.Empty;

    public ObservableCollection<ChoiceOption> Options { get; } = new();

    public string DifficultyLabel
    {
        get => _difficultyLabel;
        set => SetProperty(ref _difficultyLabel, value);
    }

    public string QuestionWord
    {
        get => _questionWord;
        set => SetProperty(ref _questionWord, value);
    }

    public string ProgressText
    {
        get => _progressText;
        set => SetProperty(ref _progressText, value);
    }

    public string ScoreText
    {
        get => _scoreText;
        set => SetProperty(ref _scoreText, value);
    }

    public bool IsCorrect
    {
        get => _isCorrect;
        set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); }
    }

    public bool IsWrong
    {
        get => _isWrong;
        set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); }
    }

    public string FeedbackText
    {
        get => _feedbackText;
        set => SetProperty(ref _feedbackText, value);
    }

    public bool HasFeedback => IsCorrect || IsWrong;

    public bool Finished
    {
        get => _finished;
        set
        {
            if (SetProperty(ref _finished, value))
                OnPropertyChanged(nameof(NotFinished));
        }
    }

    public bool NotFinished => !_finished;

    public string ResultText
    {
        get => _resultText;
        set => SetProperty(ref _resultText, value);
    }

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);

        _deck.Clear();
        var rounds = DifficultyHelper.Rounds(_difficulty);
        // Cards lacking an emoji or a word are dropped so every round has a question and an
        // answer; if fewer remain than the round count, the deck is just shorter.
        var pool = GamesData.WordCards
            .Where(c => !string.IsNullOrEmpty(c.Emoji) && !string.IsNullOrEmpty(c.Word))
            .OrderBy(_ => _rnd.Next())
            .Take(rounds)
            .ToList();
        _deck.AddRange(pool);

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

        // Throws if the filtered deck came out empty, since _index 0 has no card.
        var card = _deck[_index];
        QuestionWord = card.Word;
        ProgressText = $"第 {_index + 1} / {_deck.Count} 张";

        // Distinct plus the inequality test keeps the answer emoji out of the distractors, so
        // exactly one option is correct even when several cards share an emoji.
        var distractors = GamesData.WordCards
            .Where(c => !string.IsNullOrEmpty(c.Emoji) && c.Emoji != card.Emoji)
            .Select(c => c.Emoji)
            .Distinct()
            .OrderBy(_ => _rnd.Next())
            .Take(DifficultyHelper.OptionCount(_difficulty) - 1)
            .ToList();

        var all = new List<string> { card.Emoji! };
        all.AddRange(distractors);
        // Shuffled again so the answer is not always first.
        var shuffled = all.OrderBy(_ => _rnd.Next()).ToList();

        Options.Clear();
        foreach (var e in shuffled)
            Options.Add(new ChoiceOption(e, e == card.Emoji, 56));
    }

    /// <summary>提交选项；正确返回 true。</summary>
    public bool Submit(ChoiceOption option)
    {
        // Once answered correctly, further taps return true without scoring again, so repeated
        // taps cannot inflate the score.
        if (IsCorrect) return true;

        if (option.IsAnswer)
        {
            IsCorrect = true;
            IsWrong = false;
            FeedbackText = "真棒！🌟";
            _score++;
            UpdateScore();
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            return true;
        }

        // A wrong pick costs nothing and the round stays open, so the child can keep trying until
        // correct.
        IsWrong = true;
        IsCorrect = false;
        FeedbackText = "再看看～";
        ServiceProvider.Get<ISoundService>().PlayWrong();
        return false;
    }

    /// <summary>进入下一张，若全部完成则结算。</summary>
    public void Next()
    {
        // Next is expected only after a correct answer; calling it earlier skips the card without
        // a point.
        _index++;
        if (_index >= _deck.Count)
        {
            Finished = true;
            // Recorded once per round set, with MaxScore equal to the actual deck size, which may
            // be below the difficulty's round count.
            var isNewBest = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.HappyLiteracy,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });

            ResultText = isNewBest
                ? $"🎉 新纪录！你认识了 {_score} 个字！"
                : $"你认识了 {_score} 个字，一共 {_deck.Count} 张！";
            ServiceProvider.Get<ISoundService>().PlayWin();
        }
        else
        {
            LoadRound();
        }
    }

    public void Replay() => Start();

    /// <summary>朗读当前汉字。</summary>
    public void SpeakCurrent()
    {
        _ = Helpers.Tts.SpeakAsync(_questionWord, "zh");
    }

    private void UpdateScore()
    {
        ScoreText = $"⭐ {_score}";
    }
}
