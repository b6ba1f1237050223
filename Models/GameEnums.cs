namespace KidsSafeDesktop.Models;

/// <summary>游戏难度（家长在设置里选，所有内置游戏共用）。</summary>
public enum GameDifficulty
{
    Easy,
    Medium,
    Hard,
}

/// <summary>
/// 内置游戏类型。
/// The member names are what ChildSettings.EnabledGames stores, so renaming one disables that game
/// in saved settings. Members follow the GameCatalog display order.
/// </summary>
public enum GameType
{
    PictureWord,
    Counting,
    Matching,
    FindColor,
    Listen,
    LinkMatch,
    Maze,
    SafetyQuiz,
    Doodle,
    FishEat,
    Arithmetic,
    Sudoku,
    HappyLiteracy,
    PinyinLiteracy,
    EncyclopediaQuiz,
    WhackMole,
    Typing,
    Balloon,
    Go,
    MindRead,
    Tetris,
}

/// <summary>
/// 心灵感应魔法的档位。
/// Each value is the top of its number range (1 ~ value), so the card count follows from it:
/// 15 needs 4 cards, 31 needs 5 and 63 needs all 6.
/// </summary>
public enum MindReadLevel
{
    Easy = 15,
    Medium = 31,
    Hard = 63,
}

/// <summary>
/// 打地鼠：地鼠状态。Mole.State is an int, so these are int constants rather than an enum.
/// </summary>
public static class MoleState
{
    public const int Hidden = 0;   // 藏在洞里
    public const int Up = 1;       // 冒头
    public const int Hit = 2;      // 被打中
}
