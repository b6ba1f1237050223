namespace KidsSafeDesktop.Models;

/// <summary>简易鱼对象。</summary>
public class Fish
{
    /// <summary>
    /// Position and radius are in canvas units; collisions and growth presumably compare R values.
    /// </summary>
    public float X { get; set; }          // 圆心 X
    public float Y { get; set; }          // 圆心 Y
    public float R { get; set; }          // 半径
    public float Vx { get; set; }         // 速度 X
    public float Vy { get; set; }         // 速度 Y
    public bool IsPlayer { get; set; }
    /// <summary>
    /// Angle is kept separately from the velocity so a fish can keep facing a direction while Vx
    /// and Vy are zero.
    /// </summary>
    public double Angle { get; set; }     // 朝向角度
    public Color Color { get; set; } = Colors.Orange;
}

/// <summary>游戏信息。</summary>
public class GameInfo
{
    public GameType Type { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Emoji { get; init; } = "🎮";
    public string Description { get; init; } = string.Empty;
    public string Color { get; init; } = "#7E57C2";
}

/// <summary>游戏目录。</summary>
public static class GameCatalog
{
    /// <summary>
    /// Catalog order is display order. Each GameType should appear once, and Color is a hex string
    /// for the card tint.
    /// </summary>
    public static readonly List<GameInfo> All = new()
    {
        new GameInfo { Type = GameType.PictureWord, Title = "看图识字", Emoji = "📖", Description = "看图片，选出正确的字", Color = "#7E57C2" },
        new GameInfo { Type = GameType.Counting,    Title = "数一数",   Emoji = "🔢", Description = "数数有几个，选对数字", Color = "#26A69A" },
        new GameInfo { Type = GameType.Matching,    Title = "拼图配对", Emoji = "🧩", Description = "翻开卡片，找出相同的一对", Color = "#EF6C00" },
        new GameInfo { Type = GameType.FindColor,   Title = "找颜色",   Emoji = "🎨", Description = "听名字，找出对应的颜色", Color = "#3949AB" },
        new GameInfo { Type = GameType.Listen,      Title = "听音选物", Emoji = "🔊", Description = "听一听，选出正确的东西", Color = "#D81B60" },
        new GameInfo { Type = GameType.LinkMatch,   Title = "连连看",   Emoji = "🔗", Description = "找出相同的一对，连起来", Color = "#0097A7" },
        new GameInfo { Type = GameType.Maze,        Title = "走迷宫",   Emoji = "🌀", Description = "带着熊猫走出迷宫吧", Color = "#43A047" },
        new GameInfo { Type = GameType.SafetyQuiz,  Title = "安全小问答", Emoji = "🛡️", Description = "安全知识闯关，学会保护自己", Color = "#E53935" },
        new GameInfo { Type = GameType.Doodle,      Title = "快乐涂鸦", Emoji = "🎨", Description = "用手指画画，发挥想象力", Color = "#AB47BC" },
        new GameInfo { Type = GameType.FishEat,     Title = "大鱼吃小鱼", Emoji = "🐟", Description = "吃掉小鱼快快长大", Color = "#039BE5" },
        new GameInfo { Type = GameType.Arithmetic,  Title = "算术乐园",  Emoji = "🔢", Description = "加减乘除我来算", Color = "#00897B" },
        new GameInfo { Type = GameType.Sudoku,      Title = "数独小游戏", Emoji = "🧠", Description = "填数字，每行每列不重复", Color = "#5E35B1" },
        new GameInfo { Type = GameType.HappyLiteracy, Title = "开心识字", Emoji = "😊", Description = "看汉字，选出对应图画", Color = "#66BB6A" },
        new GameInfo { Type = GameType.PinyinLiteracy, Title = "拼音识字", Emoji = "🔤", Description = "看汉字，选出正确拼音", Color = "#26C6DA" },
        new GameInfo { Type = GameType.EncyclopediaQuiz, Title = "百科问答", Emoji = "📚", Description = "有趣的知识闯关问答", Color = "#00897B" },
        new GameInfo { Type = GameType.WhackMole,   Title = "打地鼠",     Emoji = "🔨", Description = "地鼠冒头快点它", Color = "#6D4C41" },
        new GameInfo { Type = GameType.Typing,      Title = "打字游戏",   Emoji = "⌨️", Description = "跟着读音把单词打出来", Color = "#3949AB" },
        new GameInfo { Type = GameType.Balloon,     Title = "欢乐打气球", Emoji = "🎈", Description = "气球飞起来，点破它", Color = "#EC407A" },
        new GameInfo { Type = GameType.Go,          Title = "围棋小课堂", Emoji = "⚫", Description = "9 路小棋盘，和电脑下一盘", Color = "#5D4037" },
        new GameInfo { Type = GameType.MindRead,    Title = "心灵感应魔法", Emoji = "🔮", Description = "你在心里想，我能猜出来", Color = "#7C5CFF" },
        new GameInfo { Type = GameType.Tetris,      Title = "俄罗斯方块", Emoji = "🧱", Description = "方块落下来，排满一行就消掉", Color = "#5E35B1" },
    };
}

/// <summary>难度与数量策略。</summary>
public static class DifficultyHelper
{
    /// <summary>
    /// Every helper treats unknown difficulty values as Medium, so its defaults must match the
    /// Medium row.
    /// </summary>
    public static string Label(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => "简单",
        GameDifficulty.Medium => "中等",
        GameDifficulty.Hard => "困难",
        _ => "中等",
    };

    /// <summary>
    /// Number of rounds per game: 6, 8 or 10 by difficulty.
    /// </summary>
    public static int Rounds(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => 6,
        GameDifficulty.Medium => 8,
        GameDifficulty.Hard => 10,
        _ => 8,
    };

    /// <summary>
    /// Answer choices per question; Hard needs at least five distinct candidates available.
    /// </summary>
    public static int OptionCount(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => 3,
        GameDifficulty.Medium => 4,
        GameDifficulty.Hard => 5,
        _ => 4,
    };

    /// <summary>
    /// Upper bound for counting-style values, 5/9/15.
    /// </summary>
    public static int MaxCount(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => 5,
        GameDifficulty.Medium => 9,
        GameDifficulty.Hard => 15,
        _ => 9,
    };

    /// <summary>
    /// Card pairs for matching games, so the board holds twice this many cards: 8, 12 or 16.
    /// </summary>
    public static int PairCount(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => 4,
        GameDifficulty.Medium => 6,
        GameDifficulty.Hard => 8,
        _ => 6,
    };

    /// <summary>
    /// Generic scaling multiplier of 1, 2 or 3 for games that grow numbers or speed with
    /// difficulty.
    /// </summary>
    public static int Factor(this GameDifficulty d) => d switch
    {
        GameDifficulty.Easy => 1,
        GameDifficulty.Medium => 2,
        GameDifficulty.Hard => 3,
        _ => 2,
    };
}
