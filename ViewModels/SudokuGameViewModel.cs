using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels;

/// <summary>数独的一个格子（4×4 盘面，2×2 宫）。</summary>
public class SudokuCell : BaseViewModel
{
    private int _value;
    private bool _isSelected;
    private bool _isWrong;

    public int Row { get; }
    public int Col { get; }

    /// <summary>Given cells are part of the puzzle and cannot be selected, changed or erased.</summary>
    public bool IsGiven { get; }

    /// <summary>
    /// Background by 2x2 box, in two alternating tints so the boxes stand apart; given cells take
    /// the deeper shade of their box's tint.
    /// </summary>
    public Color BoxTint { get; }

    /// <summary>0 means empty.</summary>
    public int Value
    {
        get => _value;
        set { if (SetProperty(ref _value, value)) OnPropertyChanged(nameof(ValueText)); }
    }

    public string ValueText => _value == 0 ? string.Empty : _value.ToString();

    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    public bool IsWrong { get => _isWrong; set => SetProperty(ref _isWrong, value); }

    public SudokuCell(int row, int col, int value, bool isGiven)
    {
        Row = row;
        Col = col;
        _value = value;
        IsGiven = isGiven;
        bool warm = (row / SudokuGameViewModel.BoxSize + col / SudokuGameViewModel.BoxSize) % 2 == 1;
        BoxTint = Color.FromArgb(warm
            ? (isGiven ? "#FFE082" : "#FFF8E1")
            : (isGiven ? "#D1C4E9" : "#F3EEFB"));
    }
}

/// <summary>
/// 4×4 数独：每行、每列、每个 2×2 宫里 1～4 各出现一次。按难度挖空，挖得越多越难；
/// 挖空时保证答案唯一，所以填的数可以直接和答案比对。
/// </summary>
public class SudokuGameViewModel : BaseViewModel
{
    internal const int Size = 4;
    internal const int BoxSize = 2;

    private readonly Random _rnd = new();
    private readonly int[,] _solution = new int[Size, Size];
    private GameDifficulty _difficulty = GameDifficulty.Medium;
    private SudokuCell? _selected;
    private readonly HashSet<SudokuCell> _missed = new();
    private int _blanks;

    public ObservableCollection<SudokuCell> Cells { get; } = new();

    private string _progressText = string.Empty;
    public string ProgressText { get => _progressText; set => SetProperty(ref _progressText, value); }

    private string _statusText = string.Empty;
    public string StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }

    /// <summary>
    /// Not bound by the page; RewardWatcher reads it with ProgressText ("第 x / y") to turn the
    /// share of blanks filled right at the first try into stars.
    /// </summary>
    private string _scoreText = "⭐ 0";
    public string ScoreText { get => _scoreText; set => SetProperty(ref _scoreText, value); }

    private bool _finished;
    public bool Finished { get => _finished; set => SetProperty(ref _finished, value); }

    private string _resultText = string.Empty;
    public string ResultText { get => _resultText; set => SetProperty(ref _resultText, value); }

    /// <summary>新开一局：生成完整答案，再按难度挖空。</summary>
    public void Start()
    {
        // Difficulty is read on every start, so a change in the games menu applies to the next game.
        _difficulty = ServiceProvider.Get<ISettingsService>().Current.Difficulty;
        int wanted = _difficulty switch
        {
            GameDifficulty.Easy => 6,
            GameDifficulty.Hard => 10,
            _ => 8,
        };

        Array.Clear(_solution);
        Fill(_solution, 0);
        var puzzle = (int[,])_solution.Clone();
        _blanks = Dig(puzzle, wanted);

        Cells.Clear();
        for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
                Cells.Add(new SudokuCell(r, c, puzzle[r, c], puzzle[r, c] != 0));

        _selected = null;
        _missed.Clear();
        Finished = false;
        ResultText = string.Empty;
        StatusText = "点一个空格，再点下面的数字";
        UpdateProgress();
    }

    /// <summary>选中一个空格（题目给出的数字不能选）。</summary>
    public void SelectCell(SudokuCell cell)
    {
        if (Finished || cell.IsGiven) return;
        if (_selected is not null) _selected.IsSelected = false;
        _selected = cell;
        cell.IsSelected = true;
        ServiceProvider.Get<ISoundService>().PlayClick();
        StatusText = "选好啦，点一个数字填进去";
    }

    /// <summary>
    /// Puts a digit in the selected cell and marks it wrong when it differs from the solution; the
    /// wrong digit stays visible in red until it is replaced or erased. A cell counts as missed
    /// once any wrong digit has gone into it.
    /// </summary>
    public void Input(int n)
    {
        if (Finished || n < 1 || n > Size) return;
        var cell = _selected;
        if (cell is null)
        {
            StatusText = "先点一个空格哦";
            return;
        }

        cell.Value = n;
        var sound = ServiceProvider.Get<ISoundService>();
        if (n != _solution[cell.Row, cell.Col])
        {
            cell.IsWrong = true;
            _missed.Add(cell);
            StatusText = "这个数字不对哦，看看同一行、同一列和小方块里";
            sound.PlayWrong();
            UpdateProgress();
            return;
        }

        cell.IsWrong = false;
        UpdateProgress();
        if (Cells.All(x => x.Value == _solution[x.Row, x.Col]))
        {
            Solve();
            return;
        }
        StatusText = "填对啦！🌟";
        sound.PlayCorrect();
    }

    /// <summary>擦掉选中格里自己填的数字。</summary>
    public void Erase()
    {
        if (Finished || _selected is null || _selected.Value == 0) return;
        _selected.Value = 0;
        _selected.IsWrong = false;
        ServiceProvider.Get<ISoundService>().PlayClick();
        StatusText = "擦掉啦，再试一个数字";
        UpdateProgress();
    }

    private void Solve()
    {
        if (_selected is not null) _selected.IsSelected = false;
        _selected = null;
        int firstTry = _blanks - _missed.Count;
        bool rec = ServiceProvider.Get<ILeaderboardService>().Record(new ScoreEntry
        {
            Game = GameType.Sudoku,
            Difficulty = _difficulty,
            Score = firstTry,
            MaxScore = _blanks,
            Date = DateTime.Now,
            Player = ServiceProvider.Get<ISettingsService>().Current.Nickname
        });
        ResultText = rec
            ? $"🎉 新纪录！{_blanks} 个空格一次填对 {firstTry} 个！"
            : $"数独完成！{_blanks} 个空格一次填对 {firstTry} 个！";
        StatusText = "🎉 全部填对啦，你真聪明！";
        // Finished is raised last, so RewardWatcher already sees the final score and result text.
        Finished = true;
        ServiceProvider.Get<ISoundService>().PlayWin();
    }

    /// <summary>
    /// "第 x / y 格": x is the blanks now holding the right digit, y all the blanks. ScoreText counts
    /// the right blanks never missed, which once solved is the first-try count.
    /// </summary>
    private void UpdateProgress()
    {
        int right = Cells.Count(x => !x.IsGiven && x.Value != 0 && !x.IsWrong);
        ProgressText = $"第 {right} / {_blanks} 格";
        ScoreText = $"⭐ {Cells.Count(x => !x.IsGiven && x.Value != 0 && !x.IsWrong && !_missed.Contains(x))}";
    }

    /// <summary>
    /// Randomized backtracking: fills cells in row order, trying the digits in a fresh random order
    /// at each cell, so every call gives a different complete, valid grid.
    /// </summary>
    private bool Fill(int[,] g, int pos)
    {
        if (pos == Size * Size) return true;
        int r = pos / Size, c = pos % Size;
        foreach (int d in Enumerable.Range(1, Size).OrderBy(_ => _rnd.Next()))
        {
            if (!Allowed(g, r, c, d)) continue;
            g[r, c] = d;
            if (Fill(g, pos + 1)) return true;
        }
        g[r, c] = 0;
        return false;
    }

    /// <summary>
    /// Empties up to <paramref name="wanted"/> cells in random order, putting a digit back whenever
    /// its removal would allow a second solution; returns how many cells were emptied.
    /// </summary>
    private int Dig(int[,] g, int wanted)
    {
        int removed = 0;
        foreach (int pos in Enumerable.Range(0, Size * Size).OrderBy(_ => _rnd.Next()))
        {
            if (removed >= wanted) break;
            int r = pos / Size, c = pos % Size;
            int keep = g[r, c];
            g[r, c] = 0;
            if (CountSolutions((int[,])g.Clone(), 0, 2) == 1) removed++;
            else g[r, c] = keep;
        }
        return removed;
    }

    /// <summary>Counts the solutions of a grid, stopping once <paramref name="limit"/> are found.</summary>
    private static int CountSolutions(int[,] g, int pos, int limit)
    {
        while (pos < Size * Size && g[pos / Size, pos % Size] != 0) pos++;
        if (pos == Size * Size) return 1;
        int r = pos / Size, c = pos % Size, count = 0;
        for (int d = 1; d <= Size && count < limit; d++)
        {
            if (!Allowed(g, r, c, d)) continue;
            g[r, c] = d;
            count += CountSolutions(g, pos + 1, limit - count);
            g[r, c] = 0;
        }
        return count;
    }

    /// <summary>True when d does not already appear in row r, column c or their 2x2 box.</summary>
    private static bool Allowed(int[,] g, int r, int c, int d)
    {
        for (int i = 0; i < Size; i++)
            if (g[r, i] == d || g[i, c] == d) return false;
        int br = r / BoxSize * BoxSize, bc = c / BoxSize * BoxSize;
        for (int i = 0; i < BoxSize; i++)
            for (int j = 0; j < BoxSize; j++)
                if (g[br + i, bc + j] == d) return false;
        return true;
    }
}
