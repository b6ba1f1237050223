using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// Pointer-steered game: the player fish grows by eating smaller fish and the game ends on touching
/// a clearly larger one.
/// </summary>
public class FishGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private readonly List<Microsoft.Maui.Graphics.Color> _palette = new()
    {
        Microsoft.Maui.Graphics.Colors.Orange, Microsoft.Maui.Graphics.Colors.DeepPink, Microsoft.Maui.Graphics.Colors.Gold, Microsoft.Maui.Graphics.Colors.LimeGreen,
        Microsoft.Maui.Graphics.Colors.MediumPurple, Microsoft.Maui.Graphics.Colors.Tomato, Microsoft.Maui.Graphics.Colors.Teal, Microsoft.Maui.Graphics.Colors.HotPink, Microsoft.Maui.Graphics.Colors.DodgerBlue
    };

    public Fish Player { get; } = new() { IsPlayer = true, Color = Microsoft.Maui.Graphics.Colors.OrangeRed };
    public List<Fish> Others { get; } = new();

    private float _width = 360f;
    private float _height = 640f;
    /// <summary>
    /// A zero or negative size is ignored so the bounds never collapse before layout reports a real
    /// size.
    /// </summary>
    public float Width { get => _width; set => _width = value > 0 ? value : _width; }
    public float Height { get => _height; set => _height = value > 0 ? value : _height; }

    private int _score;
    public int Score { get => _score; set => SetProperty(ref _score, value); }

    private Microsoft.Maui.Graphics.PointF _target;
    private bool _playing = true;
    public bool Playing { get => _playing; set => SetProperty(ref _playing, value); }

    private bool _gameOver;
    public bool GameOver { get => _gameOver; set => SetProperty(ref _gameOver, value); }

    public string ResultText { get; private set; } = string.Empty;

    public string ScoreText => $"🐟 吃了 {_score} 条";
    public string SizeText => $"大小 {Player.R:0}";

    // 参数
    private float _playerSpeed = 215;
    private float _aiFactor = 1f;
    private int _targetCount = 10;
    private float _spawnInterval = 1.1f;
    private float _spawnTimer;

    public void Start()
    {
        var diff = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        (_playerSpeed, _aiFactor, _targetCount, _spawnInterval, Player.R) = diff switch
        {
            GameDifficulty.Easy => (240, 0.8f, 8, 1.4f, 28),
            GameDifficulty.Hard => (190, 1.25f, 12, 0.9f, 20),
            _ => (215, 1f, 10, 1.1f, 24),
        };
        Player.X = _width / 2; Player.Y = _height / 2;
        Player.Vx = 0; Player.Vy = 0; Player.Angle = 0;
        _target = new Microsoft.Maui.Graphics.PointF(Player.X, Player.Y);

        Others.Clear();
        for (var i = 0; i < _targetCount; i++) SpawnFish();
        Score = 0;
        _spawnTimer = 0;
        Playing = true;
        GameOver = false;
        OnPropertyChanged(nameof(ScoreText));
        OnPropertyChanged(nameof(SizeText));
    }

    public void OnPointer(Microsoft.Maui.Graphics.PointF p)
    {
        _target = p;
        Playing = true;
    }

    public void Update(float dt)
    {
        if (!Playing || GameOver) return;

        // 大鱼向指针移动
        var dx = _target.X - Player.X; var dy = _target.Y - Player.Y;
        var dist = MathF.Sqrt(dx * dx + dy * dy);
        // The move is capped at the remaining distance so the fish stops on the pointer instead of
        // overshooting and jittering around it.
        if (dist > 1)
        {
            var move = MathF.Min(_playerSpeed * dt, dist);
            Player.X += dx / dist * move; Player.Y += dy / dist * move;
            Player.Angle = Math.Atan2(dy, dx);
        }
        Clamp(Player);

        // 小鱼游动
        foreach (var f in Others)
        {
            f.X += f.Vx * dt; f.Y += f.Vy * dt;
            // Setting the sign with Abs keeps a fish that is already past the wall heading back
            // inward, instead of flipping back and forth every frame.
            if (f.X < f.R) { f.X = f.R; f.Vx = Math.Abs(f.Vx); } else if (f.X > _width - f.R) { f.X = _width - f.R; f.Vx = -Math.Abs(f.Vx); }
            if (f.Y < f.R) { f.Y = f.R; f.Vy = Math.Abs(f.Vy); } else if (f.Y > _height - f.R) { f.Y = _height - f.R; f.Vy = -Math.Abs(f.Vy); }
            f.Angle = Math.Atan2(f.Vy, f.Vx);
        }

        // 碰撞：大鱼吃比自己小 6% 的
        for (var i = Others.Count - 1; i >= 0; i--)
        {
            var f = Others[i];
            var dx2 = f.X - Player.X; var dy2 = f.Y - Player.Y;
            // Contact counts at 70% of the summed radii, so for radii 24 and 20 the centres must
            // be within 30.8.
            if (MathF.Sqrt(dx2 * dx2 + dy2 * dy2) > (Player.R + f.R) * 0.7f) continue;
            // Fish within 6% of the player's size pass through harmlessly in either direction.
            if (Player.R > f.R * 1.06f)
            {
                Others.RemoveAt(i);
                // Growth is capped at radius 66.
                Player.R = MathF.Min(Player.R + 0.7f, 66);
                Score++;
                ServiceProvider.Get<ISoundService>().PlayCorrect();
                OnPropertyChanged(nameof(ScoreText));
                OnPropertyChanged(nameof(SizeText));
            }
            else if (f.R > Player.R * 1.06f)
            {
                EndGame();
                return;
            }
        }

        _spawnTimer += dt;
        // Eaten fish are replaced one at a time, at most one per interval, up to the starting
        // count.
        if (_spawnTimer >= _spawnInterval && Others.Count < _targetCount)
        {
            _spawnTimer = 0;
            SpawnFish();
        }
    }

    private void EndGame()
    {
        Playing = false;
        GameOver = true;
        ServiceProvider.Get<ISoundService>().PlayWrong();

        // FishEat has no fixed maximum, so MaxScore repeats the score.
        var isNewRecord = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
        {
            Game = GameType.FishEat,
            Difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty,
            Score = _score,
            MaxScore = _score,
            Date = DateTime.Now,
            Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
        });
        ResultText = isNewRecord
            ? $"🎉 新纪录！你一共吃了 {_score} 条小鱼！"
            : $"你被大鲨鱼吃掉啦～这次吃了 {_score} 条小鱼，再来一次？";
        OnPropertyChanged(nameof(ResultText));
    }

    private void SpawnFish()
    {
        var angle = _rnd.NextDouble() * Math.PI * 2;
        var speed = (50 + _rnd.Next(0, 70)) * _aiFactor;
        var side = _rnd.Next(4);
        // The radius is 12 plus up to twice the player radius, clamped to at most 2.2 times that
        // radius; with radius 24 that gives 12 to 52.8, so some spawned fish are dangerous.
        var margin = 12f + _rnd.Next(0, (int)(Player.R * 2));
        margin = Math.Clamp(margin, 10, Player.R * 2.2f);
        float x, y;
        // Fish spawn at the midpoint of a random edge, inset by their own radius.
        switch (side) { case 0: (x, y) = (margin, _height / 2); break; case 1: (x, y) = (_width - margin, _height / 2); break; case 2: (x, y) = (_width / 2, margin); break; default: (x, y) = (_width / 2, _height - margin); break; }
        var f = new Fish { X = x, Y = y, R = margin, Vx = (float)Math.Cos(angle) * speed, Vy = (float)Math.Sin(angle) * speed, Color = _palette[_rnd.Next(_palette.Count)] };
        Others.Add(f);
    }

    private void Clamp(Fish f)
    {
        f.X = Math.Clamp(f.X, f.R, _width - f.R);
        f.Y = Math.Clamp(f.Y, f.R, _height - f.R);
    }

    public void Replay() => Start();
}
