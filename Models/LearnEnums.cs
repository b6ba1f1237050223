namespace KidsSafeDesktop.Models;

/// <summary>
/// 数学年级。Grade1 is 0, so (int)grade + 1 is the school grade used by the question bank.
/// </summary>
public enum MathGrade
{
    Grade1,
    Grade2,
    Grade3,
    Grade4,
    Grade5,
    Grade6,
    Grade7,
    Grade8,
    Grade9,
}

/// <summary>
/// 英语年级。Grade1 is 0: the question bank stores grade 1..9 and casts back with
/// (EnglishGrade)(grade - 1).
/// </summary>
public enum EnglishGrade
{
    Grade1,
    Grade2,
    Grade3,
    Grade4,
    Grade5,
    Grade6,
    Grade7,
    Grade8,
    Grade9,
}

/// <summary>口算专项：全部 / 加 / 减 / 乘 / 除 / 混合。All means no topic filter.</summary>
public enum OralTopic
{
    All,
    Add,
    Sub,
    Mul,
    Div,
    Mixed,
}
