using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.ViewModels;

public class WhackMoleGameViewModel : BaseViewModel
{
    public List<Mole> Moles { get; } = new();

    readonly Random _rnd = new();

    float _timeLeft = 60f;
    public float TimeLeft => _timeLeft;
    int _displaySec = 60;
    public string TimeText => $"⏱ {_displaySec}s";

    /// <summary>
    /// The setter discards its value; the text is always built from _score, so changes are
    /// announced by raising ScoreText directly.
    /// </summary>
    public string ScoreText { get => $"💥 {_score}"; private set { _ = value; } }

    float _w, _h;
    int _score;
    bool _playing = true;
    bool _gameOver;
    public bool GameOver { get => _gameOver; private set => SetProperty(ref _gameOver, value); }

    /// <summary>
    /// Start replaces these from the difficulty setting; these are the Medium values.
    /// </summary>
    float _upTime = 1.1f, _spawnInterval = 0.5f;   // 难度参数（中等默认）
    int _maxUp = 3;                                  // 同时最多冒头的地鼠数
    float _spawnTimer;

    string _resultText = string.Empty;
    public string ResultText { get => _resultText; private set => SetProperty(ref _resultText, value); }

    public void SetSize(float w, float h)
    {
        if (w <= 0 || h <= 0) return;
        // The grid is rebuilt only when the size really changes, since Layout clears every mole
        // and its state.
        var changed = !_w.Equals(w) || !_h.Equals(h);
        _w = w; _h = h;
        if (changed) Layout();
    }

    void Layout()
    {
        Moles.Clear();
        // 26 px side margins, 36 px top and 16 px bottom; e.g. 600x400 gives 182.67x116 cells and
        // a hole radius of 116*0.34 = 39.44.
        float gridH = _h - 16 - 36, gridW = _w - 2 * 26;
        float cellW = gridW / 3f, cellH = gridH / 3f;
        float r = MathF.Min(cellW, cellH) * 0.34f;
        for (int row = 0; row < 3; row++)
            for (int col = 0; col < 3; col++)
            {
                float cx = 26 + (col + 0.5f) * cellW;
                float cy = 36 + (row + 0.5f) * cellH;
                Moles.Add(new Mole { X = cx, Y = cy, R = r, State = MoleState.Hidden, Timer = 0 });
            }
    }

    public void Start()
    {
        var diff = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        (_upTime, _spawnInterval, _maxUp) = diff switch
        {
            GameDifficulty.Easy => (1.45f, 0.72f, 2),
            GameDifficulty.Hard => (0.80f, 0.34f, 4),
            _ => (1.1f, 0.50f, 3),
        };
        foreach (var m in Moles) { m.State = MoleState.Hidden; m.Timer = 0; }
        _score = 0; _timeLeft = 60f; _displaySec = 60; _spawnTimer = 0;
        _playing = true; GameOver = false;
        OnPropertyChanged(nameof(ScoreText));
        OnPropertyChanged(nameof(TimeText));
    }

    public void Update(float dt)
    {
        // Once time runs out, Update and OnTap do nothing until Start resets the flags.
        if (!_playing || _gameOver) return;

        _timeLeft -= dt;
        if (_timeLeft <= 0)
        {
            _timeLeft = 0;
            EndGame();
            return;
        }
        // Rounds up, so 59.2 s left shows "60s"; the text is raised only when the whole second
        // changes.
        int sec = (int)Math.Ceiling(_timeLeft);
        if (sec != _displaySec) { _displaySec = sec; OnPropertyChanged(nameof(TimeText)); }

        // 冒头 / 缩回倒计时
        foreach (var m in Moles)
        {
            // Hit moles also count down, so the short hit pose ends and the hole can be reused.
            if (m.State == MoleState.Up || m.State == MoleState.Hit)
            {
                m.Timer -= dt;
                if (m.Timer <= 0) m.State = MoleState.Hidden;
            }
        }

        _spawnTimer += dt;
        if (_spawnTimer >= _spawnInterval)
        {
            // Resetting to zero rather than subtracting the interval means a long frame gives at
            // most one spawn.
            _spawnTimer = 0;
            int upCount = 0;
            // Hit moles count toward the cap, so a struck mole still blocks a new spawn until it
            // hides.
            foreach (var m in Moles) if (m.State != MoleState.Hidden) upCount++;
            if (upCount < _maxUp)
            {
                var hidden = new List<Mole>();
                foreach (var m in Moles) if (m.State == MoleState.Hidden) hidden.Add(m);
                if (hidden.Count > 0)
                {
                    var pick = hidden[_rnd.Next(hidden.Count)];
                    pick.State = MoleState.Up;          // 新冒头的地鼠拿满计时
                    pick.Timer = _upTime;
                }
            }
        }
    }

    public void OnTap(PointF p)
    {
        if (!_playing || _gameOver) return;
        foreach (var m in Moles)
        {
            if (m.State == MoleState.Up)
            {
                float dx = m.X - p.X, dy = m.Y - p.Y;
                // The hit circle is slightly smaller than the drawn mole, 95% of its radius.
                float rr = m.R * 0.95f;
                if (dx * dx + dy * dy <= rr * rr)
                {
                    m.State = MoleState.Hit;
                    m.Timer = 0.22f;
                    _score++;
                    ServiceProvider.Get<ISoundService>().PlayCorrect();
                    OnPropertyChanged(nameof(ScoreText));
                    // Only one mole is scored per tap, even where circles overlap.
                    return;
                }
            }
        }
    }

    void EndGame()
    {
        _playing = false;
        GameOver = true;
        var sound = ServiceProvider.Get<ISoundService>();
        var isRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
        {
            Game = GameType.WhackMole, Difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty,
            Score = _score, MaxScore = _score, Date = DateTime.Now,
            Player = ServiceProvider.Get<ISettingsService>().Current.Nickname });
        ResultText = isRecord ? $"🎉 新纪录！你打了 {_score} 只地鼠！" : $"时间到！你一共打了 {_score} 只地鼠，真厉害！";
        sound.PlayWin();
    }

    public void Replay() => Start();

    public WhackMoleGameViewModel() { }
}
