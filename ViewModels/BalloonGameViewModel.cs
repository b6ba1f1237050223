namespace KidsSafeDesktop.ViewModels;

using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

/// <summary>气球小海洋玩法逻辑。</summary>
public class BalloonGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<Color> _palette = new()
    {
        Colors.Red,
        Colors.Orange,
        Colors.Gold,
        Colors.Green,
        Colors.DodgerBlue,
        Colors.Purple,
        Colors.DeepPink,
        Colors.Teal
    };
    private float _w;
    private float _h;
    private float _timeLeft = 60f;
    private int _displaySec = 60;
    private bool _playing = true;
    private int _score;
    private bool _gameOver;
    private float _spawnTimer;
    private float _spawnInterval = 0.85f;
    private float _riseMin = 70f;
    private float _riseMax = 120f;
    private string _resultText = string.Empty;

    /// <summary>当前气球集合（供 View 按索引绘制）。</summary>
    public List<Balloon> Balloons { get; } = new();

    /// <summary>剩余时间（秒，浮点，View 用于计算弹簧进度）。</summary>
    public float TimeLeft => _timeLeft;

    /// <summary>时间显示文本。</summary>
    public string TimeText => $"⏱ {_displaySec}s";

    /// <summary>得分显示文本。</summary>
    public string ScoreText
    {
        get => $"🎈 {_score}";
        private set { }
    }

    /// <summary>是否已结束。</summary>
    public bool GameOver
    {
        get => _gameOver;
        private set => SetProperty(ref _gameOver, value);
    }

    /// <summary>结算卡结果文案。</summary>
    public string ResultText
    {
        get => _resultText;
        private set => SetProperty(ref _resultText, value);
    }

    /// <summary>设置画布尺寸。</summary>
    public void SetSize(float w, float h)
    {
        if (w <= 0 || h <= 0)
        {
            return;
        }

        _w = w;
        _h = h;
    }

    /// <summary>开始（重置）游戏。</summary>
    public void Start()
    {
        // Difficulty is read on every Start, so a settings change takes effect on the next round
        // or replay, never mid-game.
        GameDifficulty diff = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        switch (diff)
        {
            case GameDifficulty.Easy:
                _spawnInterval = 1.05f;
                _riseMin = 55f;
                _riseMax = 95f;
                break;
            case GameDifficulty.Hard:
                _spawnInterval = 0.55f;
                _riseMin = 95f;
                _riseMax = 160f;
                break;
            default:
                _spawnInterval = 0.80f;
                _riseMin = 75f;
                _riseMax = 130f;
                break;
        }
        // Start doubles as reset: clearing balloons and zeroing timers here is what lets Replay
        // reuse it without leftover state.
        Balloons.Clear();
        _score = 0;
        _timeLeft = 60f;
        _displaySec = 60;
        _spawnTimer = 0f;
        _playing = true;
        GameOver = false;
        OnPropertyChanged(nameof(ScoreText));
        OnPropertyChanged(nameof(TimeText));
    }

    /// <summary>每帧更新。</summary>
    public void Update(float dt)
    {
        if (!_playing || _gameOver)
        {
            return;
        }

        // Once the clock reaches zero the game ends this frame and balloons are not moved or
        // spawned again.
        _timeLeft -= dt;
        if (_timeLeft <= 0)
        {
            _timeLeft = 0;
            EndGame();
            return;
        }
        // Ceiling keeps the label from showing 0 while time remains; e.g. 0.3s left shows 1s. The
        // notification fires only when the whole second changes.
        int sec = (int)Math.Ceiling(_timeLeft);
        if (sec != _displaySec)
        {
            _displaySec = sec;
            OnPropertyChanged(nameof(TimeText));
        }

        // 更新气球
        for (int i = Balloons.Count - 1; i >= 0; i--)
        {
            Balloon b = Balloons[i];
            if (b.Popped)
            {
                // Popped balloons stay in the list for their PopTimer so the View can draw the
                // burst, then are removed.
                b.PopTimer -= dt;
                if (b.PopTimer <= 0)
                {
                    Balloons.RemoveAt(i);
                }
                continue;
            }

            b.Y += b.Vy * dt;
            // Balloons rise with negative Vy; one is dropped once it is a full diameter above the
            // top edge, i.e. fully out of view.
            if (b.Y < -b.R * 2)
            {
                Balloons.RemoveAt(i);
            }
        }

        _spawnTimer += dt;
        if (_spawnTimer >= _spawnInterval)
        {
            // The timer resets to zero rather than subtracting the interval, so at most one
            // balloon spawns per frame even after a long dt.
            _spawnTimer = 0f;
            SpawnBalloon();
        }
    }

    /// <summary>生成一个气球。</summary>
    private void SpawnBalloon()
    {
        // Spawning waits until SetSize has given a positive canvas, otherwise x and y would be
        // meaningless.
        if (_w <= 0 || _h <= 0)
        {
            return;
        }

        // Radius is 26 to 47. x is kept at least r from each side; e.g. w=400, r=30 gives x in
        // 30..370.
        float r = 26f + _rnd.Next(0, 22);
        float x = r + (float)_rnd.NextDouble() * (_w - 2 * r);
        float rise = _riseMin + (float)_rnd.NextDouble() * (_riseMax - _riseMin);
        Balloons.Add(new Balloon
        {
            X = x,
            Y = _h + r,
            R = r,
            Vy = -rise,
            Color = _palette[_rnd.Next(_palette.Count)]
        });
    }

    /// <summary>处理点击（命中检测）。</summary>
    public void OnTap(PointF p)
    {
        if (!_playing || _gameOver)
        {
            return;
        }

        // Scanning from the end hits the most recently added balloon first, and only one balloon
        // pops per tap.
        for (int i = Balloons.Count - 1; i >= 0; i--)
        {
            Balloon b = Balloons[i];
            if (b.Popped)
            {
                continue;
            }

            float dx = b.X - p.X;
            float dy = b.Y - p.Y;
            // The hit circle is 5% larger than the drawn radius to make small fingers' taps count.
            float rr = b.R * 1.05f;
            if (dx * dx + dy * dy <= rr * rr)
            {
                b.Popped = true;
                b.PopTimer = 0.22f;
                _score++;
                ServiceProvider.Get<ISoundService>().PlayCorrect();
                OnPropertyChanged(nameof(ScoreText));
                return;
            }
        }
    }

    private void EndGame()
    {
        _playing = false;
        GameOver = true;
        // Score and MaxScore are both the pop count because this game has no fixed maximum.
        bool newRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
        {
            Game = GameType.Balloon,
            Difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty,
            Score = _score,
            MaxScore = _score,
            Date = DateTime.Now,
            Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
        });
        ResultText = newRecord ? $"🎉 新纪录！你戳破了 {_score} 个气球！" : $"时间到！你一共戳破了 {_score} 个气球，真开心！";
        ServiceProvider.Get<ISoundService>().PlayWin();
    }

    /// <summary>复玩。</summary>
    public void Replay() => Start();
}
