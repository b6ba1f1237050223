namespace KidsSafeDesktop.Models;

/// <summary>考试学科。</summary>
public enum ExamSubject { Chinese, Math, English }

/// <summary>题目类型。</summary>
public enum ExamQuestionKind { Choice, Fill, Judge }

/// <summary>
/// Display and lookup helpers for exam subjects; any unlisted subject falls through to English in
/// every mapper except FromCode.
/// </summary>
public static class ExamSubjectInfo
{
    /// <summary>
    /// Code is the stable string key; FromCode must stay its exact inverse.
    /// </summary>
    public static string Code(this ExamSubject s) => s switch
    {
        ExamSubject.Chinese => "chinese",
        ExamSubject.Math => "math",
        _ => "english",
    };

    public static string Name(this ExamSubject s) => s switch
    {
        ExamSubject.Chinese => "语文",
        ExamSubject.Math => "数学",
        _ => "英语",
    };

    public static string Emoji(this ExamSubject s) => s switch
    {
        ExamSubject.Chinese => "📖",
        ExamSubject.Math => "🧮",
        _ => "🔤",
    };

    /// <summary>
    /// Hex colour strings are parsed by Color.FromArgb in ExamPaper.
    /// </summary>
    public static string Accent(this ExamSubject s) => s switch
    {
        ExamSubject.Chinese => "#EF5350",
        ExamSubject.Math => "#29B6F6",
        _ => "#66BB6A",
    };

    /// <summary>
    /// Unknown or differently-cased codes return null instead of defaulting, so callers must handle
    /// a missing subject.
    /// </summary>
    public static ExamSubject? FromCode(string code) => code switch
    {
        "chinese" => ExamSubject.Chinese,
        "math" => ExamSubject.Math,
        "english" => ExamSubject.English,
        _ => null,
    };
}

/// <summary>试卷（最简：学科 / 年级 / 标题 / 学期）。</summary>
public class ExamPaper
{
    public int Id { get; init; }
    public int Grade { get; init; }
    public ExamSubject Subject { get; init; } = ExamSubject.Chinese;
    public int QuestionCount { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Term { get; init; } = string.Empty;
    /// <summary>
    /// Suggested minutes shown in the subtitle; defaults to 60 when not set.
    /// </summary>
    public int DurationMin { get; init; } = 60;
    public string Note { get; init; } = string.Empty;

    public string SubjectName => Subject.Name();
    public string SubjectEmoji => Subject.Emoji();
    public Color AccentColor => Color.FromArgb(Subject.Accent());
    /// <summary>
    /// Term is omitted with its separator when empty, e.g. "20 题 · 建议 60 分钟".
    /// </summary>
    public string Subtitle => string.IsNullOrEmpty(Term)
        ? $"{QuestionCount} 题 · 建议 {DurationMin} 分钟"
        : $"{Term} · {QuestionCount} 题 · 建议 {DurationMin} 分钟";
}

/// <summary>试题模型。choice/fill/judge 字段按类型填充。</summary>
public class ExamQuestion
{
    public int Id { get; init; }
    public int PaperId { get; init; }
    public int Ordinal { get; init; }
    public ExamQuestionKind Kind { get; init; }
    public string Stem { get; init; } = string.Empty;
    /// <summary>
    /// Only choice questions are expected to fill Options; fill and judge leave it empty.
    /// </summary>
    public List<string> Options { get; init; } = new();
    public string Answer { get; init; } = string.Empty;
    public string Explain { get; init; } = string.Empty;

    /// <summary>
    /// Judge is also the label for any unlisted kind.
    /// </summary>
    public string KindName => Kind switch
    {
        ExamQuestionKind.Choice => "单选题",
        ExamQuestionKind.Fill => "填空题",
        _ => "判断题",
    };

    public string KindEmoji => Kind switch
    {
        ExamQuestionKind.Choice => "🔘",
        ExamQuestionKind.Fill => "✏️",
        _ => "⚖️",
    };
}

/// <summary>考试回顾项：用于「查看详情」展示每题并标记正确/错误。</summary>
public class ExamReviewItem
{
    public string OrdinalText { get; init; } = string.Empty;
    public string Stem { get; init; } = string.Empty;
    public bool IsCorrect { get; init; }
    public string YourAnswer { get; init; } = string.Empty;
    public string CorrectAnswer { get; init; } = string.Empty;
    public string Explain { get; init; } = string.Empty;

    /// <summary>
    /// Green or red card background follows the same IsCorrect flag as the mark.
    /// </summary>
    public string Mark => IsCorrect ? "✅" : "❌";
    public string YourText => "你的答案：" + YourAnswer;
    public string CorrectText => "正确答案：" + CorrectAnswer;
    public Color CardColor => IsCorrect ? Color.FromArgb("#E8F5E9") : Color.FromArgb("#FFEBEE");
}
