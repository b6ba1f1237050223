using System.Text;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 简易围棋模拟引擎（9×9）。
/// 规则简化：有气提子、点目获胜、可停一手。
/// </summary>
public sealed class GoEngine
{
    public const int Size = 9;

    public const byte Empty = 0;
    public const byte Black = 1;
    public const byte White = 2;

    private byte[,] _cells = new byte[Size, Size];
    private readonly List<string> _positions = [];
    private readonly Stack<GoSnapshot> _history = [];
    private readonly struct GoSnapshot
    {
        public byte[,] Cells { get; init; }
        public byte Turn { get; init; }
        public int CapturedByBlack { get; init; }
        public int CapturedByWhite { get; init; }
        public (int Row, int Col)? LastMove { get; init; }
        public int ConsecutivePasses { get; init; }
        public int MoveCount { get; init; }
        public bool Finished { get; init; }
        public int PositionCount { get; init; }
    }

    public GoEngine()
    {
        _positions.Add(PositionKey(_cells));
    }

    public byte Turn { get; private set; } = Black;
    public int CapturedByBlack { get; private set; }
    public int CapturedByWhite { get; private set; }
    public (int Row, int Col)? LastMove { get; private set; }
    public int ConsecutivePasses { get; private set; }
    public bool Finished { get; private set; }
    public int MoveCount { get; private set; }
    public bool CanUndo => _history.Count > 0;

    public byte At(int row, int col) => _cells[row, col];

    public static byte Opponent(byte color) => color == Black ? White : Black;

    public static string ColorName(byte color) => color == Black ? "黑棋" : "白棋";

    /// <summary>落子。返回理由：成功、合法拒绝或需提示（自杀/打劫）。</summary>
    public GoMoveResult Play(int row, int col)
    {
        if (Finished) return GoMoveResult.Finished;
        if (row < 0 || row >= Size || col < 0 || col >= Size)
            return GoMoveResult.OutOfBoard;
        if (_cells[row, col] != Empty)
            return GoMoveResult.Occupied;

        // Simulation runs on a copy, so a rejected move leaves the board, turn and history
        // untouched.
        var sim = Simulate(row, col, Turn);
        if (sim.Suicide) return GoMoveResult.Suicide;
        if (sim.Ko) return GoMoveResult.Ko;

        // The snapshot must be taken before any mutation so Undo restores the exact pre-move
        // state.
        PushHistory();

        _cells[row, col] = Turn;
        // Only the opponent's dead groups are removed; the mover's own group was already checked
        // for liberties in Simulate.
        int captured = RemoveDeadGroups(_cells, Opponent(Turn));
        if (Turn == Black) CapturedByBlack += captured; else CapturedByWhite += captured;

        LastMove = (row, col);
        ConsecutivePasses = 0;
        MoveCount++;
        // Every played position is recorded so the next move can be checked against the position
        // before this one.
        _positions.Add(PositionKey(_cells));
        Turn = Opponent(Turn);
        return GoMoveResult.Ok;
    }

    public void Pass()
    {
        if (Finished) return;
        PushHistory();
        ConsecutivePasses++;
        MoveCount++;
        LastMove = null;
        // A pass also records a key, so the list stays one entry per move and Undo can trim it by
        // count.
        _positions.Add(PositionKey(_cells));
        // Two passes in a row end the game; Turn is left on the second passer.
        if (ConsecutivePasses >= 2)
        {
            Finished = true;
            return;
        }
        Turn = Opponent(Turn);
    }

    /// <summary>悔棋一步；无历史返回 false。</summary>
    public bool Undo()
    {
        if (_history.Count == 0) return false;
        var snap = _history.Pop();
        // Cloned again so the stored snapshot is not shared with the live board.
        _cells = (byte[,])snap.Cells.Clone();
        Turn = snap.Turn;
        CapturedByBlack = snap.CapturedByBlack;
        CapturedByWhite = snap.CapturedByWhite;
        LastMove = snap.LastMove;
        ConsecutivePasses = snap.ConsecutivePasses;
        MoveCount = snap.MoveCount;
        Finished = snap.Finished;
        // Trims the position list back to its length at snapshot time, undoing both plays and
        // passes.
        while (_positions.Count > snap.PositionCount)
            _positions.RemoveAt(_positions.Count - 1);
        return true;
    }

    public bool IsLegalMove(int row, int col, out int captured)
    {
        captured = 0;
        if (row < 0 || row >= Size || col < 0 || col >= Size) return false;
        if (_cells[row, col] != Empty) return false;
        var sim = Simulate(row, col, Turn);
        captured = sim.Captured;
        return !sim.Suicide && !sim.Ko;
    }

    /// <summary>
    /// An off-board or occupied point is reported as suicide so callers can treat it as unplayable
    /// without a separate check.
    /// </summary>
    internal SimResult Evaluate(int row, int col, byte color)
    {
        if (row < 0 || row >= Size || col < 0 || col >= Size || _cells[row, col] != Empty)
            return new SimResult { Suicide = true };
        return Simulate(row, col, color);
    }

    /// <summary>
    /// Area scoring: stones on the board plus empty regions bordered by only one color. A region
    /// touching both colors, or none on an empty board, counts for nobody.
    /// </summary>
    public (int Black, int White) AreaScore()
    {
        int black = 0, white = 0;
        for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
            {
                if (_cells[r, c] == Black) black++;
                else if (_cells[r, c] == White) white++;
            }

        var seen = new bool[Size, Size];
        for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
            {
                if (_cells[r, c] != Empty || seen[r, c]) continue;
                var region = new List<(int, int)>();
                bool touchBlack = false, touchWhite = false;
                var q = new Queue<(int, int)>();
                q.Enqueue((r, c));
                seen[r, c] = true;
                while (q.Count > 0)
                {
                    var (rr, cc) = q.Dequeue();
                    region.Add((rr, cc));
                    // Stones stop the flood fill; only empty points are expanded, while any stone
                    // color met marks the region as touching it.
                    foreach (var (nr, nc) in Neighbors(rr, cc))
                    {
                        byte v = _cells[nr, nc];
                        if (v == Black) touchBlack = true;
                        else if (v == White) touchWhite = true;
                        else if (!seen[nr, nc])
                        {
                            seen[nr, nc] = true;
                            q.Enqueue((nr, nc));
                        }
                    }
                }
                if (touchBlack && !touchWhite) black += region.Count;
                else if (touchWhite && !touchBlack) white += region.Count;
            }

        return (black, white);
    }

    #region Internal engine helpers

    private void PushHistory()
    {
        _history.Push(new GoSnapshot
        {
            Cells = (byte[,])_cells.Clone(),
            Turn = Turn,
            CapturedByBlack = CapturedByBlack,
            CapturedByWhite = CapturedByWhite,
            LastMove = LastMove,
            ConsecutivePasses = ConsecutivePasses,
            MoveCount = MoveCount,
            Finished = Finished,
            PositionCount = _positions.Count
        });
    }

    /// <summary>模拟落子：返回提子数、是否自杀、是否打劫等。</summary>
    private SimResult Simulate(int row, int col, byte color)
    {
        // Captures happen before the liberty count, so a move that fills its last liberty but
        // captures is not suicide.
        var b = (byte[,])_cells.Clone();
        b[row, col] = color;
        int captured = RemoveDeadGroups(b, Opponent(color));
        int liberties = CountLiberties(b, row, col);
        if (liberties == 0)
            return new SimResult { Suicide = true };
        string key = PositionKey(b);
        // Simple ko: rejected only if the result equals the position two entries back, the one
        // before the opponent's last move. Longer repetition cycles are not detected.
        bool ko = _positions.Count >= 2 && _positions[^2] == key;

        return new SimResult
        {
            Captured = captured,
            OwnLiberties = liberties,
            OpponentAtari = CountGroupsWithOneLiberty(b, Opponent(color)),
            Ko = ko
        };
    }

    /// <summary>移除无气的同色棋块，返回提子数。</summary>
    private static int RemoveDeadGroups(byte[,] b, byte color)
    {
        int captured = 0;
        var visited = new bool[Size, Size];
        for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
            {
                // The shared visited array makes each group get collected once per scan.
                if (b[r, c] != color || visited[r, c]) continue;
                var group = CollectGroup(b, r, c, visited);
                if (CountLiberties(b, group) == 0)
                {
                    foreach (var (gr, gc) in group)
                    {
                        b[gr, gc] = Empty;
                        captured++;
                    }
                }
            }
        return captured;
    }

    private static List<(int Row, int Col)> CollectGroup(byte[,] b, int row, int col, bool[,] visited)
    {
        byte color = b[row, col];
        var group = new List<(int, int)>();
        var q = new Queue<(int, int)>();
        q.Enqueue((row, col));
        visited[row, col] = true;
        while (q.Count > 0)
        {
            var (r, c) = q.Dequeue();
            group.Add((r, c));
            foreach (var (nr, nc) in Neighbors(r, c))
            {
                if (b[nr, nc] == color && !visited[nr, nc])
                {
                    visited[nr, nc] = true;
                    q.Enqueue((nr, nc));
                }
            }
        }
        return group;
    }

    private static int CountLiberties(byte[,] b, int row, int col)
    {
        // A fresh visited array, since this count stands alone and must not skip stones marked by
        // another scan.
        var group = CollectGroup(b, row, col, new bool[Size, Size]);
        return CountLiberties(b, group);
    }

    private static int CountLiberties(byte[,] b, List<(int Row, int Col)> stones)
    {
        // Marks each empty point once, so a liberty shared by several stones of the group counts
        // once.
        var lib = new bool[Size, Size];
        int count = 0;
        foreach (var (r, c) in stones)
        {
            foreach (var (nr, nc) in Neighbors(r, c))
            {
                if (b[nr, nc] == Empty && !lib[nr, nc])
                {
                    lib[nr, nc] = true;
                    count++;
                }
            }
        }
        return count;
    }

    private static int CountGroupsWithOneLiberty(byte[,] b, byte color)
    {
        int count = 0;
        var visited = new bool[Size, Size];
        for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
            {
                if (b[r, c] != color || visited[r, c]) continue;
                var group = CollectGroup(b, r, c, visited);
                if (CountLiberties(b, group) == 1) count++;
            }
        return count;
    }

    private static IEnumerable<(int Row, int Col)> Neighbors(int r, int c)
    {
        if (r > 0) yield return (r - 1, c);
        if (r < Size - 1) yield return (r + 1, c);
        if (c > 0) yield return (r, c - 1);
        if (c < Size - 1) yield return (r, c + 1);
    }

    private static string PositionKey(byte[,] b)
    {
        // 81 cell digits plus 9 row separators make 90 characters.
        var sb = new StringBuilder(Size * Size + Size);
        for (int r = 0; r < Size; r++)
        {
            for (int c = 0; c < Size; c++)
                sb.Append((char)('0' + b[r, c]));
            sb.Append('/');
        }
        return sb.ToString();
    }

    #endregion
}
