using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// 拼音识字游戏：看汉字（配图），选出它的拼音。
/// 一轮的汉字数由难度决定，选对计分；卡片来自 GamesData.PinyinCards。
/// </summary>
public class PinyinLiteracyViewModel : BaseViewModel
{
    /// <summary>
    /// One generator shared by deck, distractor and option shuffles.
    /// </summary>
    private readonly Random _rnd = new();

    private readonly List<PinyinCard> _deck = new();
    private PinyinCard? _card;
    private int _index;
    private int _score;
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private string _questionWord = string.Empty;
    private string _currentEmoji = string.Empty;
    private string _currentImage = string.Empty;
    private bool _showImage;
    private string _progressText = string.Empty;
    private string _scoreText = "⭐ 0";
    private string _difficultyLabel = "中等";

    private bool _isCorrect;
    private bool _isWrong;
    private string _feedbackText = string.Empty;

    private bool _finished;
    private string _resultText = string.Empty;

    /// <summary>
    /// Each tone-marked vowel with its four toned forms, used to make a same-letters, other-tone
    /// distractor on Hard.
    /// </summary>
    private static readonly string[] ToneRows = { "āáǎà", "ēéěè", "īíǐì", "ōóǒò", "ūúǔù", "ǖǘǚǜ" };

    public ObservableCollection<ChoiceOption> Options { get; } = new();

    public string DifficultyLabel
    {
        get => _difficultyLabel;
        set => SetProperty(ref _difficultyLabel, value);
    }

    /// <summary>要认的汉字。</summary>
    public string QuestionWord
    {
        get => _questionWord;
        set => SetProperty(ref _questionWord, value);
    }

    public string CurrentEmoji
    {
        get => _currentEmoji;
        set => SetProperty(ref _currentEmoji, value);
    }

    public string CurrentImage
    {
        get => _currentImage;
        set => SetProperty(ref _currentImage, value);
    }

    /// <summary>卡片有图片时显示图片，否则显示 Emoji。</summary>
    public bool ShowImage
    {
        get => _showImage;
        set => SetProperty(ref _showImage, value);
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

    /// <summary>Raised together with IsCorrect and IsWrong.</summary>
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
        // Cards lacking a word or its pinyin are dropped so every round has a question and an
        // answer; if fewer remain than the round count, the deck is just shorter.
        var pool = GamesData.PinyinCards
            .Where(c => !string.IsNullOrEmpty(c.Word) && !string.IsNullOrEmpty(c.Pinyin))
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
        _card = card;
        QuestionWord = card.Word;
        CurrentEmoji = card.Emoji;
        CurrentImage = card.Image;
        ShowImage = card.HasImage;
        ProgressText = $"第 {_index + 1} / {_deck.Count} 个";

        var all = new List<string> { card.Pinyin };
        all.AddRange(Distractors(card, DifficultyHelper.OptionCount(_difficulty) - 1));
        // Shuffled so the answer is not always first.
        var shuffled = all.OrderBy(_ => _rnd.Next()).ToList();

        Options.Clear();
        foreach (var p in shuffled)
            Options.Add(new ChoiceOption(p, p == card.Pinyin));
    }

    /// <summary>
    /// Wrong pinyin for a card, all different from the answer and from each other. Other cards'
    /// pinyin with the same number of syllables come first (so a one-character word is not told
    /// apart by length alone), then the rest; on Hard one of them is the answer with another tone.
    /// </summary>
    private List<string> Distractors(PinyinCard card, int count)
    {
        var result = new List<string>();
        if (count <= 0) return result;

        if (_difficulty == GameDifficulty.Hard)
        {
            var toned = OtherTone(card.Pinyin);
            if (toned is not null) result.Add(toned);
        }

        int syllables = SyllableCount(card.Pinyin);
        var others = GamesData.PinyinCards
            .Select(c => c.Pinyin)
            .Where(p => !string.IsNullOrEmpty(p) && p != card.Pinyin)
            .Distinct()
            .OrderBy(p => SyllableCount(p) == syllables ? 0 : 1)
            .ThenBy(_ => _rnd.Next());
        foreach (var p in others)
        {
            if (result.Count >= count) break;
            if (!result.Contains(p)) result.Add(p);
        }
        return result;
    }

    private static int SyllableCount(string pinyin) =>
        pinyin.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;

    /// <summary>
    /// The same pinyin with the first tone-marked vowel moved to a different tone, e.g. "māo" to
    /// "máo", "mǎo" or "mào"; null when no vowel carries a tone mark.
    /// </summary>
    private string? OtherTone(string pinyin)
    {
        for (int i = 0; i < pinyin.Length; i++)
        {
            foreach (var row in ToneRows)
            {
                int tone = row.IndexOf(pinyin[i]);
                if (tone < 0) continue;
                int other = (tone + 1 + _rnd.Next(3)) % 4;
                return pinyin.Substring(0, i) + row[other] + pinyin.Substring(i + 1);
            }
        }
        return null;
    }

    /// <summary>提交选项；正确返回 true。</summary>
    public bool Submit(ChoiceOption option)
    {
        // Once answered correctly, further taps return true without scoring again.
        if (IsCorrect) return true;

        if (option.IsAnswer)
        {
            IsCorrect = true;
            IsWrong = false;
            FeedbackText = $"真棒！🌟 {QuestionWord} 读 {option.Display}";
            _score++;
            UpdateScore();
            ServiceProvider.Get<ISoundService>().PlayCorrect();
            SpeakCurrent();
            return true;
        }

        // A wrong pick costs nothing and the round stays open, as in 开心识字, so the child can keep
        // trying until correct.
        IsWrong = true;
        IsCorrect = false;
        FeedbackText = $"再看看～ {option.Display} 不对哦";
        ServiceProvider.Get<ISoundService>().PlayWrong();
        return false;
    }

    /// <summary>进入下一个字，若全部完成则结算。</summary>
    public void Next()
    {
        // A late timer after the last card must not record the round twice.
        if (Finished) return;
        _index++;
        if (_index >= _deck.Count)
        {
            Finished = true;
            var isNewBest = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.PinyinLiteracy,
                Difficulty = _difficulty,
                Score = _score,
                MaxScore = _deck.Count,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });

            ResultText = isNewBest
                ? $"🎉 新纪录！你读对了 {_score} 个字的拼音！"
                : $"你读对了 {_score} 个字的拼音，一共 {_deck.Count} 个！";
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
        if (_card is null) return;
        _ = Helpers.Tts.SpeakAsync(_card.Word, "zh");
    }

    private void UpdateScore()
    {
        ScoreText = $"⭐ {_score}";
    }
}
