using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>
/// 连连看方块：一个矩阵中剩下不能连线的话就重新洗牌。
/// </summary>
public class LinkTile : BaseViewModel
{
    public int Row { get; init; }
    public int Col { get; init; }
    /// <summary>
    /// ERow/ECol are the tile's position in the padded grid (Row/Col plus one), used to index _grid
    /// and by FindPath; Row/Col are the zero-based layout position.
    /// </summary>
    public int ERow { get; init; }
    public int ECol { get; init; }

    private int _typeId;
    public int TypeId { get => _typeId; set => SetProperty(ref _typeId, value); }

    private string _image = string.Empty;
    public string Image { get => _image; set => SetProperty(ref _image, value); }

    private bool _selected;
    public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }

    private bool _removed;
    public bool Removed { get => _removed; set => SetProperty(ref _removed, value); }

    private bool _hint;
    public bool Hint { get => _hint; set => SetProperty(ref _hint, value); }
}

public class LinkMatchGameViewModel : BaseViewModel
{
    private readonly Random _rnd = new();
    private int _rows, _cols, _cell;
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    /// <summary>
    /// Board is padded by one empty ring on every side so paths may run around the outside of the
    /// tiles. A cell holds a type index, or -1 when empty or removed.
    /// </summary>
    private int[][] _grid = Array.Empty<int[]>();
    private LinkTile? _first;
    private int _removedPairs;
    private int _totalPairs;
    private bool _finished;
    private bool _busy;

    public ObservableCollection<LinkTile> Tiles { get; } = new();

    public int Rows => _rows;
    public int Cols => _cols;
    public int CellSize => _cell;

    private static readonly string[] TileImages = new[]
    {
        "ll_butterfly.png", "ll_bee.png", "ll_ladybug.png", "ll_snail.png",
        "ll_caterpillar.png", "ll_spider.png", "ll_dragonfly.png", "ll_beetle.png"
    };

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }
    private string _difficultyLabel = "中等";
    public string DifficultyLabel { get => _difficultyLabel; set => SetProperty(ref _difficultyLabel, value); }
    public bool Finished { get => _finished; set { if (SetProperty(ref _finished, value)) OnPropertyChanged(nameof(NotFinished)); } }
    public bool NotFinished => !_finished;
    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    /// <summary>两方块之间的连线路径坐标（行/列，单位为格）</summary>
    private List<(int x, int y)>? _pathPoints;
    public List<(int x, int y)>? PathPoints
    {
        get => _pathPoints;
        set => SetProperty(ref _pathPoints, value);
    }

    public void Start()
    {
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        DifficultyLabel = DifficultyHelper.Label(_difficulty);
        switch (_difficulty)
        {
            // Every size must have an even rows*cols, or one tile is left without a partner:
            // 4x4=16, 5x6=30, 6x8=48.
            case GameDifficulty.Easy: (_rows, _cols, _cell) = (4, 4, 74); break;
            case GameDifficulty.Medium: (_rows, _cols, _cell) = (5, 6, 62); break;
            case GameDifficulty.Hard: (_rows, _cols, _cell) = (6, 8, 52); break;
            default: (_rows, _cols, _cell) = (5, 6, 62); break;
        }
        BuildBoard();
        _first = null;
        _busy = false;
        _removedPairs = 0;
        Finished = false;
        // A dealt board with no linkable pair is reshuffled at once, as after a removal.
        if (!AnyMoveExists()) Shuffle();
        UpdateProgress();
    }

    private void BuildBoard()
    {
        int totalRows = _rows + 2;
        int totalCols = _cols + 2;
        _grid = new int[totalRows][];
        for (int r = 0; r < totalRows; r++)
        {
            _grid[r] = new int[totalCols];
            for (int c = 0; c < totalCols; c++)
                _grid[r][c] = -1;
        }

        // Types cycle through the eight images, so with more than eight pairs a type appears in
        // several pairs. For example, Hard has 24 pairs, so each of the 8 images is used on 3
        // pairs (6 tiles).
        _totalPairs = (_rows * _cols) / 2;
        var types = new List<int>();
        for (int i = 0; i < _totalPairs; i++)
        {
            int t = i % TileImages.Length;
            types.Add(t);
            types.Add(t);
        }
        // 洗牌
        for (int i = types.Count - 1; i > 0; i--)
        {
            int j = _rnd.Next(i + 1);
            (types[i], types[j]) = (types[j], types[i]);
        }

        // 填充棋盘
        Tiles.Clear();
        int idx = 0;
        for (int r = 1; r <= _rows; r++)
            for (int c = 1; c <= _cols; c++)
            {
                int type = types[idx++];
                _grid[r][c] = type;
                Tiles.Add(new LinkTile
                {
                    Row = r - 1,
                    Col = c - 1,
                    ERow = r,
                    ECol = c,
                    TypeId = type,
                    Image = TileImages[type]
                });
            }
    }

    /// <summary>
    /// Taps follow this order: ignore input while busy, finished or removed; a first tap selects;
    /// tapping the same tile again deselects; a different type or a tile with no path moves the
    /// selection to the new tile; otherwise the pair is removed.
    /// </summary>
    public async Task OnTileTapped(LinkTile tile)
    {
        if (_busy || Finished || tile.Removed) return;
        var sound = ServiceProvider.Get<ISoundService>();
        if (_first is null)
        {
            _first = tile;
            tile.Selected = true;
            sound.PlayClick();
            return;
        }
        if (ReferenceEquals(_first, tile))
        {
            tile.Selected = false;
            _first = null;
            return;
        }
        if (_first.TypeId != tile.TypeId)
        {
            _first.Selected = false;
            _first = tile;
            tile.Selected = true;
            sound.PlayClick();
            return;
        }

        var path = FindPath(_first, tile);
        if (path is null)
        {
            _first.Selected = false;
            _first = tile;
            tile.Selected = true;
            sound.PlayClick();
            return;
        }

        _busy = true;
        sound.PlayCorrect();
        // Grid cells are cleared at once so later path searches see them empty, while PathPoints
        // stays set for 260 ms so the view can draw the line. _busy blocks taps during that delay.
        PathPoints = path;
        _grid[_first.ERow][_first.ECol] = -1;
        _grid[tile.ERow][tile.ECol] = -1;
        _first.Selected = false;
        _first.Removed = true;
        tile.Removed = true;
        _first = null;
        _removedPairs++;
        UpdateProgress();
        await Task.Delay(260);
        PathPoints = null;
        _busy = false;

        if (_removedPairs >= _totalPairs)
        {
            Finished = true;
            bool rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
            {
                Game = GameType.LinkMatch,
                Difficulty = _difficulty,
                Score = _totalPairs,
                MaxScore = _totalPairs,
                Date = DateTime.Now,
                Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
            });
            ResultText = rec ? "🎉 新纪录！全部连光啦！" : "全部连光啦，你真棒！🎉";
            sound.PlayWin();
        }
        else if (!AnyMoveExists())
        {
            Shuffle();
        }

    }

    /// <summary>提示：找出一对可以连线的方块并高亮</summary>
    public void ShowHint()
    {
        if (Finished) return;
        ClearHint();
        foreach (var a in Tiles.Where(t => !t.Removed))
        {
            var match = Tiles.Where(t => !ReferenceEquals(t, a) && !t.Removed && t.TypeId == a.TypeId);
            foreach (var b in match)
            {
                if (FindPath(a, b) is not null)
                {
                    a.Hint = true;
                    b.Hint = true;
                    return;
                }
            }
        }
    }

    private void ClearHint()
    {
        foreach (var t in Tiles) t.Hint = false;
    }

    /// <summary>重新洗牌（保证仍然有解）</summary>
    public void Shuffle()
    {
        if (Finished) return;
        var remaining = Tiles.Where(t => !t.Removed).ToList();
        var types = remaining.Select(t => t.TypeId).OrderBy(_ => _rnd.Next()).ToList();
        for (int i = 0; i < remaining.Count; i++)
        {
            var t = remaining[i];
            t.TypeId = types[i];
            t.Image = TileImages[types[i]];
            _grid[t.ERow][t.ECol] = types[i];
        }
        _first = null;
        ClearHint();
        int attempts = 0;
        while (!AnyMoveExists() && attempts++ < 10)
        {
            types = types.OrderBy(_ => _rnd.Next()).ToList();
            for (int i = 0; i < remaining.Count; i++)
            {
                var t = remaining[i];
                t.TypeId = types[i];
                t.Image = TileImages[types[i]];
                _grid[t.ERow][t.ECol] = types[i];
            }
        }
    }

    private bool AnyMoveExists()
    {
        var remaining = Tiles.Where(t => !t.Removed).ToList();
        for (int i = 0; i < remaining.Count; i++)
            for (int j = i + 1; j < remaining.Count; j++)
                if (remaining[i].TypeId == remaining[j].TypeId && FindPath(remaining[i], remaining[j]) is not null)
                    return true;
        return false;
    }

    /// <summary>如果能用折线不超过2个拐角连接，返回连线路径（用于绘制指引线）；否则返回 null</summary>
    private List<(int x, int y)>? FindPath(LinkTile a, LinkTile b)
    {
        int totalRows = _rows + 2;
        int totalCols = _cols + 2;
        int[] dr = { -1, 1, 0, 0 };
        int[] dc = { 0, 0, -1, 1 };
        int sr = a.ERow; int sc = a.ECol;
        var visited = new HashSet<(int r, int c, int dir, int turns)>();
        var parent = new Dictionary<(int r, int c, int dir, int turns), (int r, int c, int dir, int turns)?>();
        var queue = new Queue<(int r, int c, int dir, int turns)>();

        var originStates = new List<(int r, int c, int dir, int turns)>();
        for (int initDir = 0; initDir < 4; initDir++)
        {
            var origin = (sr, sc, initDir, 0);
            visited.Add(origin);
            parent[origin] = null;
            queue.Enqueue(origin);
            originStates.Add(origin);
        }

        (int r, int c, int dir, int turns)? endState = null;
        while (queue.Count > 0)
        {
            var (r, c, dir, turns) = queue.Dequeue();
            // The first state to reach b is taken. Because the search is breadth-first, that path
            // has the fewest cells among paths with two or fewer turns.
            if (r == b.ERow && c == b.ECol)
            {
                endState = (r, c, dir, turns);
                break;
            }
            for (int nd = 0; nd < 4; nd++)
            {
                int nr = r + dr[nd];
                int nc = c + dc[nd];
                if (nr < 0 || nc < 0 || nr >= totalRows || nc >= totalCols) continue;
                int newTurns = turns + (nd == dir ? 0 : 1);
                if (newTurns > 2) continue;
                bool isEnd = nr == b.ERow && nc == b.ECol;
                if (!isEnd && _grid[nr][nc] != -1) continue;
                var nextState = (nr, nc, nd, newTurns);
                if (visited.Contains(nextState)) continue;
                visited.Add(nextState);
                parent[nextState] = (r, c, dir, turns);
                queue.Enqueue(nextState);
            }
        }
        if (endState == null) return null;

        // 回溯出整条折线路径的所有格
        var rawPath = new List<(int x, int y)>();
        (int r, int c, int dir, int turns)? current = endState;
        while (current.HasValue)
        {
            rawPath.Add((current.Value.r, current.Value.c));
            current = parent[current.Value];
        }
        rawPath.Reverse();

        // 精简：只保留拐点（起点、终点及方向改变处）
        var simplified = new List<(int x, int y)> { rawPath[0] };
        for (int i = 1; i < rawPath.Count - 1; i++)
        {
            var prev = simplified[^1];
            var curr = rawPath[i];
            var next = rawPath[i + 1];
            int dx1 = Math.Sign(curr.Item1 - prev.Item1);
            int dy1 = Math.Sign(curr.Item2 - prev.Item2);
            int dx2 = Math.Sign(next.Item1 - curr.Item1);
            int dy2 = Math.Sign(next.Item2 - curr.Item2);
            if (dx1 != dx2 || dy1 != dy2) simplified.Add(curr);
        }
        simplified.Add(rawPath[^1]);
        return simplified;
    }

    public void Replay() => Start();

    private void UpdateProgress()
    {
        ProgressText = $"已消除 {_removedPairs} / {_totalPairs} 对";
    }
}
