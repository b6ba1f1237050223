using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

public class MemoryCard : BaseViewModel
{
    private bool _faceUp;
    private bool _matched;

    public string Emoji { get; }
    public int PairId { get; }

    /// <summary>
    /// Matched cards always stay face up, whatever _faceUp holds.
    /// </summary>
    public bool FaceUp => _faceUp || _matched;

    public bool Matched
    {
        get => _matched;
        set { if (SetProperty(ref _matched, value)) { OnPropertyChanged(nameof(FaceUp)); OnPropertyChanged(nameof(Display)); } }
    }

    public string Display => FaceUp ? Emoji : "❓";

    public MemoryCard(string emoji, int pairId)
    {
        Emoji = emoji;
        PairId = pairId;
    }

    public void SetFaceUp(bool value)
    {
        if (_faceUp == value) return;
        _faceUp = value;
        OnPropertyChanged(nameof(FaceUp));
        OnPropertyChanged(nameof(Display));
    }
}

public class MatchingGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private MemoryCard? _first;
    private bool _busy;
    private int _matchedPairs;
    private int _totalPairs;

    public ObservableCollection<MemoryCard> Cards { get; } = new();

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
    private string _difficultyLabel = "中等";
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }
    private bool _finished;
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;
    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);
        int pairs = DifficultyHelper.PairCount(_difficulty);
        var chosen = GamesData.MatchingEmojis.OrderBy(_ => _rnd.Next()).Take(pairs).ToList();
        var deck = new List<MemoryCard>();
        foreach (var emoji in chosen)
        {
            // Both cards of one emoji share the hash as their pair id. Matching works because the
            // two cards of a pair carry the same string. Separate emojis whose hashes were equal
            // would also count as a pair.
            int pairId = emoji.GetHashCode();
            deck.Add(new MemoryCard(emoji, pairId));
            deck.Add(new MemoryCard(emoji, pairId));
        }
        var shuffled = deck.OrderBy(_ => _rnd.Next()).ToList();
        Cards.Clear();
        foreach (var c in shuffled) Cards.Add(c);
        _first = null;
        _busy = false;
        _matchedPairs = 0;
        _totalPairs = pairs;
        Finished = false;
        UpdateProgress();
    }

    public async Task OnCardTapped(MemoryCard card)
    {
        // Ignoring face-up cards stops the same card, or an already matched card, from being taken
        // as its own partner.
        if (_busy || card.FaceUp || Finished) return;
        var sound = ServiceProvider.Get<ISoundService>();
        sound.PlayClick();

        card.SetFaceUp(true);

        if (_first is null)
        {
            _first = card;
        }
        else if (_first.PairId == card.PairId)
        {
            _first.Matched = true;
            card.Matched = true;
            _first = null;
            _matchedPairs++;
            sound.PlayCorrect();
            UpdateProgress();
            if (_matchedPairs >= _totalPairs)
            {
                Finished = true;
                bool rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
                {
                    Game = GameType.Matching,
                    Difficulty = _difficulty,
                    Score = _totalPairs,
                    MaxScore = _totalPairs,
                    Date = DateTime.Now,
                    Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
                });
                ResultText = rec ? "🎉 新纪录！全部配对成功，你赢了！" : "全部配对成功，你赢了！🎉";
                sound.PlayWin();
            }
        }
        else
        {
            _busy = true;
            sound.PlayWrong();
            // The first card is copied to a local before the delay, so the right card is flipped
            // back even though _first is reset later. Taps are blocked for 800 ms while both cards
            // stay visible.
            var first = _first;
            await Task.Delay(800);
            first.SetFaceUp(false);
            card.SetFaceUp(false);
            _first = null;
            _busy = false;
        }
    }

    public void Replay() => Start();

    private void UpdateProgress()
    {
        ProgressText = $"已配对 {_matchedPairs} / {_totalPairs}";
    }
}
