namespace KidsSafeDesktop.Models;

/// <summary>围棋落子结果。Ok is the only success value; the rest say why a move was refused.</summary>
public enum GoMoveResult
{
    Ok,
    Finished,
    OutOfBoard,
    Occupied,
    Suicide,
    Ko,
}

/// <summary>
/// 棋子颜色。GoEngine keeps colours as bytes (GoEngine.Turn, At), so this holds byte constants
/// equal to the engine's own.
/// </summary>
public static class StoneColor
{
    public const byte Black = GoEngine.Black;
}

/// <summary>模拟落子的结果：是否自杀、是否打劫、提子数、自己的气、对方被打吃的块数。</summary>
public readonly struct SimResult
{
    public bool Suicide { get; init; }
    public bool Ko { get; init; }
    public int Captured { get; init; }
    /// <summary>Liberties of the group that holds the new stone, after captures.</summary>
    public int OwnLiberties { get; init; }
    /// <summary>Opponent groups left with exactly one liberty.</summary>
    public int OpponentAtari { get; init; }
}
