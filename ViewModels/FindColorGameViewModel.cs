using System.Collections.ObjectModel;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Colour quiz: each round speaks a target colour name and offers swatches to pick from; the score
/// counts the rounds answered correctly.
/// </summary>
public class FindColorGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<ColorItem> _deck = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;

    public ObservableCollection<ColorOption> Options { get; } = new();

    private ColorItem _target = new();
    private string _targetName = string.Empty;
    public string TargetName { get => _targetName; set => SetProperty(ref _targetName, value); }

    private Microsoft.Maui.Graphics.Color _targetColor = Microsoft.Maui.Graphics.Colors.Black;
    public Microsoft.Maui.Graphics.Color TargetColor { get => _targetColor; set => SetProperty(ref _targetColor, value); }

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

    private string _scoreText = "⭐ 0";
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }

    private string _difficultyLabel = "中等";
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }

    private bool _isCorrect;
    public bool IsCorrect { get => _isCorrect; set { if (SetProperty(ref _isCorrect, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    private bool _isWrong;
    public bool IsWrong { get => _isWrong; set { if (SetProperty(ref _isWrong, value)) OnPropertyChanged(nameof(HasFeedback)); } }

    private string _feedbackText = string.Empty;
    public string FeedbackText { get => _feedbackText; set => SetProperty(ref _feedbackText, value); }

    public bool HasFeedback => IsCorrect || IsWrong;

    private bool _finished;
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;

    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    private int _index;
    private int _score;

    public void Start()
    {
        // Difficulty is read fresh on every start, so a change made in the games menu applies to
        // the next game.
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);

        _deck.Clear();
        var n = DifficultyHelper.Rounds(_difficulty);
        // Take quietly returns fewer items when Colors holds fewer than the round count, so the
        // deck size, not the setting, is the round total.
        _deck.AddRange(GamesData.Colors.OrderBy(_ => _rnd.Next()).Take(n));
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

        _target = _deck[_index];
        TargetName = _target.Name;
        TargetColor = Microsoft.Maui.Graphics.Color.FromArgb(_target.Hex);
        ProgressText = $"第 {(_index + 1)} / {_deck.Count} 题";

        var pool = new List<ColorItem> { _target };
        // Distractors are filtered by hex, so a colour can never appear twice and the target has
        // exactly one matching swatch.
        var others = GamesData.Colors
            .Where(c => c.Hex != _target.Hex)
            .OrderBy(_ => _rnd.Next())
            .Take(DifficultyHelper.OptionCount(_difficulty) - 1)
            .ToList();
        pool.AddRange(others);
        var shuffled = pool.OrderBy(_ => _rnd.Next()).ToList();

        Options.Clear();
        foreach (var c in shuffled)
        {
            Options.Add(new ColorOption(c.Name, Microsoft.Maui.Graphics.Color.FromArgb(c.Hex), c.Hex == _target.Hex));
        }

        SpeakAsync(_target.Name);
    }

    public bool Submit(ColorOption option)
    {
        // After a correct answer, further taps are ignored so the score goes up at most once per
        // round.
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
            SpeakAsync("真棒");
            return true;
        }

        // A wrong pick keeps the round open so the child can try again; it costs no points.
        IsWrong = true;
        IsCorrect = false;
        FeedbackText = "再找找～";
        sound.PlayWrong();
        return false;
    }

    public void SpeakTarget() => SpeakAsync(_target.Name);

    public void Next()
    {
        _index++;
        // MaxScore is the deck size, which can be smaller than the difficulty's round count.
        if (_index >= _deck.Count)
        {
            Finished = true;
            var isNewRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.FindColor,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = isNewRecord
                ? $"🎉 新纪录！你找对了 {_score} 个颜色！"
                : $"你找对了 {_score} 个颜色，一共 {_deck.Count} 题！";
            ServiceProvider.Get<ISoundService>().PlayWin();
            return;
        }
        LoadRound();
    }

    public void Replay() => Start();

    /// <summary>
    /// A null language is passed here, unlike the "zh" used by the eye exercise.
    /// </summary>
    private static Task SpeakAsync(string text) => Tts.SpeakAsync(text, null);

    private void UpdateScore() => ScoreText = $"⭐ {_score}";
}

public class ColorOption : BaseViewModel
{
    public string Name { get; }
    public Microsoft.Maui.Graphics.Color Swatch { get; }
    public bool IsAnswer { get; }

    public ColorOption(string name, Microsoft.Maui.Graphics.Color swatch, bool isAnswer)
    {
        Name = name;
        Swatch = swatch;
        IsAnswer = isAnswer;
    }
}
