/*
 * Runs a picture-to-word matching quiz. Start reads the difficulty from settings, builds a
 * shuffled deck and loads the first card. LoadRound fills the picture, word, progress text and
 * option list for the current index. Submit checks a tapped option and updates the score and
 * feedback. Next advances the index and, after the last card, records the result on the
 * leaderboard. Submit and Next act on the deck that Start builds, so Start runs first, and Replay
 * simply calls it again.
 */
using System.Collections.ObjectModel;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Immutable choice; IsAnswer is fixed when LoadRound compares the text with the current card's
/// word.
/// </summary>
public class WordOption : BaseViewModel
{
    public WordOption(string text, bool isAnswer)
    {
        Text = text;
        IsAnswer = isAnswer;
    }

    public string Text { get; }
    public bool IsAnswer { get; }
}

/// <summary>
/// Runs one round of picture cards: a shuffled deck sized by difficulty, and options of one correct
/// word plus distractors.
/// </summary>
public class PictureWordGameViewModel : BaseViewModel
{
    /// <summary>
    /// One generator serves the deck shuffle, the distractor pick and the option order.
    /// </summary>
    private readonly Random _rnd = new();
    private readonly List<PictureWordCard> _deck = new();

    /// <summary>
    /// Indexes _deck from 0 up to _deck.Count; reaching Count means the round is over.
    /// </summary>
    private int _index;
    /// <summary>
    /// At most one point per card, because Submit stops scoring once IsCorrect is set.
    /// </summary>
    private int _score;
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private string _emoji = "🐱";
    private string _currentImage = string.Empty;
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";
    private bool _showImage;
    private bool _isCorrect;
    private bool _isWrong;
    private string _feedbackText = string.Empty;
    private bool _finished;
    private string _resultText = string.Empty;

    public ObservableCollection<WordOption> Options { get; } = new();

    public string DifficultyLabel
    {
        get => _difficultyLabel;
        set => SetProperty(ref _difficultyLabel, value);
    }

    public string Emoji
    {
        get => _emoji;
        set => SetProperty(ref _emoji, value);
    }

    public string CurrentImage
    {
        get => _currentImage;
        set => SetProperty(ref _currentImage, value);
    }

    public bool ShowImage
    {
        get => _showImage;
        set => SetProperty(ref _showImage, value);
    }

    public string CurrentWord
    {
        get => _currentWord;
        set => SetProperty(ref _currentWord, value);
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
        // HasFeedback is derived from both flags, so it is re-raised whenever either one changes.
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
        // NotFinished has no setter of its own, so its change is raised here.
        set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); }
    }

    public bool NotFinished => !_finished;

    public string ResultText
    {
        get => _resultText;
        set => SetProperty(ref _resultText, value);
    }

    /// <summary>
    /// Also read directly by SpeakCurrent, which uses the field rather than the property.
    /// </summary>
    private string _currentWord = string.Empty;

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);

        // Cleared so that a replay does not append new cards to the old deck.
        _deck.Clear();
        var rounds = DifficultyHelper.Rounds(_difficulty);
        // Shuffles by random sort keys; when the pool is smaller than the round count the deck is
        // simply shorter.
        _deck.AddRange(GamesData.WordCards.OrderBy(_ => _rnd.Next()).Take(rounds));

        _index = 0;
        _score = 0;
        // Resetting Finished here also raises NotFinished for the new round.
        Finished = false;
        UpdateScore();
        LoadRound();
    }

    private void LoadRound()
    {
        // The previous card's feedback is cleared before the new card is shown.
        IsCorrect = false;
        IsWrong = false;
        FeedbackText = string.Empty;

        // Assumes the deck is not empty; an empty card pool would fail here on the first round.
        var card = _deck[_index];
        Emoji = card.Emoji;
        CurrentImage = card.Image;
        ShowImage = card.HasImage;
        CurrentWord = card.Word;
        // The index is shown 1-based, e.g. index 0 of a 10-card deck reads 第 1 / 10 张.
        ProgressText = $"第 {_index + 1} / {_deck.Count} 张";

        var correct = new List<string> { card.Word };
        // Distractors exclude the answer's word and duplicates, so the answer appears exactly
        // once; fewer options show when the pool is small.
        var distractors = GamesData.WordCards
            .Where(c => c.Word != card.Word)
            .Select(c => c.Word)
            .Distinct()
            .OrderBy(_ => _rnd.Next())
            .Take(DifficultyHelper.OptionCount(_difficulty) - 1)
            .ToList();
        correct.AddRange(distractors);

        // Mixes the answer in with the distractors so it is not always first; with an option count
        // of 4 the list holds the answer plus 3 other words.
        var shuffled = correct.OrderBy(_ => _rnd.Next()).ToList();
        Options.Clear();
        foreach (var opt in shuffled)
            Options.Add(new WordOption(opt, opt == card.Word));
    }

    public bool Submit(WordOption option)
    {
        // Once answered correctly, further taps neither score again nor replay sounds.
        if (IsCorrect)
            return true;

        if (option.IsAnswer)
        {
            IsCorrect = true;
            IsWrong = false;
            FeedbackText = "真棒！🌟";
            // Wrong taps cost nothing, so the score counts cards eventually answered right.
            _score++;
            UpdateScore();
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            return true;
        }

        IsWrong = true;
        IsCorrect = false;
        FeedbackText = "再想想～";
        ServiceProvider.Get<ISoundService>().PlayWrong();
        return false;
    }

    public void Next()
    {
        _index++;
        // After the last card the result is recorded once and no further round is loaded.
        if (_index >= _deck.Count)
        {
            Finished = true;
            // Record reports whether this entry is a new record, which picks the result text.
            // MaxScore is the deck length, so a perfect round scores MaxScore.
            var isNew = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.PictureWord,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = isNew
                ? $"🎉 新纪录！你认识了 {_score} 个字！"
                : $"你认识了 {_score} 个字，一共 {_deck.Count} 张！";
            ServiceProvider.Get<ISoundService>().PlayWin();
            return;
        }

        LoadRound();
    }

    public void Replay()
    {
        Start();
    }

    public void SpeakCurrent()
    {
        // Fire-and-forget: the task is discarded, so speech failures are not observed here.
        _ = Tts.SpeakAsync(_currentWord, "zh");
    }

    private void UpdateScore()
    {
        // Called after every change to _score so the bound text stays in step.
        ScoreText = $"⭐ {_score}";
    }
}
