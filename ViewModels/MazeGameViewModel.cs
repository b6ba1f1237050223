using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>走迷宫。使用递归回溯生成完美迷宫（奇数网格），路径格 = true，墙格 = false。</summary>
    public class MazeGameViewModel : BaseViewModel
    {
        private readonly Random _rnd = new();
        private GameDifficulty _difficulty = GameDifficulty.Medium;
        private bool[][] _maze = Array.Empty<bool[]>();
        private int _dim;
        private int _pr = 1, _pc = 1, _moves;
        private bool _finished;
        private string _difficultyLabel = "中等";
        private string _resultText = string.Empty;

        public int Dim => _dim;
        public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
        public bool NotFinished => !_finished;
        public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }
        public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

        /// <summary>玩家当前位置。</summary>
        public int PlayerRow { get => _pr; private set => SetProperty(ref _pr, value); }
        public int PlayerCol { get => _pc; private set => SetProperty(ref _pc, value); }

        /// <summary>起点在 (1,1)；终点在右下角路径格。</summary>
        public (int R, int C) StartPos => (1, 1);
        /// <summary>
        /// With _dim = 2·cells+1, the end cell (_dim−2, _dim−2) has odd coordinates and is
        /// therefore always a carved passage; e.g. 8 cells give a 17×17 grid ending at (15,15).
        /// </summary>
        public (int R, int C) End => (_dim - 2, _dim - 2);

        /// <summary>
        /// Bounds are checked before indexing, so callers may probe cells outside the grid.
        /// </summary>
        public bool IsPassage(int r, int c) => r >= 0 && c >= 0 && r < _dim && c < _dim && _maze[r][c];

        public MazeGameViewModel() { }

        public void Start()
        {
            _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
            DifficultyLabel = DifficultyHelper.Label(_difficulty);
            int cells = _difficulty switch { GameDifficulty.Easy => 6, GameDifficulty.Medium => 8, GameDifficulty.Hard => 10, _ => 8 };
            // An odd size leaves a wall ring around the edge and walls between the odd-indexed
            // cells.
            _dim = 2 * cells + 1;
            Generate();
            // Backing fields are set directly, so the position is reset without raising change
            // notices for PlayerRow or PlayerCol.
            _pr = StartPos.R; _pc = StartPos.C; _moves = 0;
            Finished = false;
        }

        /// <summary>递归回溯生成完美迷宫：(奇,奇) 为路径格，步长 2。</summary>
        private void Generate()
        {
            int n = _dim;
            // 单元格"已访问"标记
            var vis = new bool[n][];
            _maze = new bool[n][];
            for (int i = 0; i < n; i++)
            {
                vis[i] = new bool[n];
                _maze[i] = new bool[n];
            }
            // An explicit stack replaces recursion; each cell is visited once, so every passage
            // cell is reachable by exactly one path and the end is always reachable.
            var stack = new Stack<(int r, int c)>();
            _maze[1][1] = true;
            vis[1][1] = true;
            stack.Push((1, 1));
            var dirs = new[] { (-2, 0), (2, 0), (0, -2), (0, 2) };
            while (stack.Count > 0)
            {
                var (r, c) = stack.Peek();
                var nexts = new List<(int r, int c)>();
                foreach (var (dr, dc) in dirs)
                {
                    int nr = r + dr, nc = c + dc;
                    // The bounds keep steps on odd interior cells and never carve the outer wall.
                    if (nr > 0 && nc > 0 && nr < n - 1 && nc < n - 1 && !vis[nr][nc])
                        nexts.Add((nr, nc));
                }
                if (nexts.Count == 0) { stack.Pop(); continue; }
                var (nR, nC) = nexts[_rnd.Next(nexts.Count)];
                // 打通中间格
                _maze[(r + nR) / 2][(c + nC) / 2] = true;
                _maze[nR][nC] = true;
                vis[nR][nC] = true;
                stack.Push((nR, nC));
            }
        }

        public void TryMove(int r, int c)
        {
            if (Finished) return;
            if (!IsPassage(r, c)) return;
            // 只允许移动一步（相邻）
            if (Math.Abs(r - _pr) + Math.Abs(c - _pc) != 1) return;
            ServiceProvider.Get<ISoundService>().PlayClick();
            PlayerRow = r; PlayerCol = c;
            _moves++;
            // The maze leaderboard entry is a fixed 1/1; the move count appears only in the
            // message.
            if (r == End.R && c == End.C) Win();
        }

        private void Win()
        {
            Finished = true;
            var sound = ServiceProvider.Get<ISoundService>();
            var rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.Maze, Difficulty = _difficulty,
                Score = 1, MaxScore = 1, Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = rec ? $"🎉 新纪录！用了 {_moves} 步走出迷宫！" : $"你带熊猫走出迷宫啦，用了 {_moves} 步！🐼";
            sound.PlayWin();
        }

        public void Replay() => Start();
    }
}
