namespace KidsSafeDesktop.Models;

/// <summary>小学/初中口算题目</summary>
public class OralProblem
{
    public string Expression { get; init; } = string.Empty;
    public double Answer { get; init; }
    public string Category { get; init; } = string.Empty;
    public bool HasRemainder { get; init; }
    public int Remainder { get; init; }

    public string AnswerText
    {
        get
        {
            // Without a remainder only the quotient text is shown; Remainder is then 0 and
            // ignored.
            if (!HasRemainder) return Format(Answer);
            return $"{Format(Answer)} 余 {Remainder}";
        }
    }

    /// <summary>
    /// Invariant culture keeps the decimal point stable across locales; "0.##" drops trailing
    /// zeros, so 3.0 shows as 3 and 2.50 shows as 2.5.
    /// </summary>
    public static string Format(double v)
        => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>错题记录</summary>
public class WrongRecord
{
    public string Expression { get; init; } = string.Empty;
    public string CorrectText { get; init; } = string.Empty;
    public string YourText { get; init; } = string.Empty;
}

public static class OralGenerator
{
    private static readonly Random R = new();
    /// <summary>
    /// Random.Next excludes its upper bound, so max + 1 makes both ends inclusive; RInt(1, 9) can
    /// return 9.
    /// </summary>
    private static int RInt(int min, int max) => R.Next(min, max + 1);

    /// <summary>
    /// Grades without a title in this switch fall back to the first-grade label.
    /// </summary>
    public static string GradeTitle(this MathGrade g) => g switch
    {
        MathGrade.Grade1 => "一年级",
        MathGrade.Grade2 => "二年级",
        MathGrade.Grade3 => "三年级",
        MathGrade.Grade4 => "四年级",
        MathGrade.Grade5 => "五年级",
        MathGrade.Grade6 => "六年级",
        MathGrade.Grade7 => "初一",
        MathGrade.Grade8 => "初二",
        MathGrade.Grade9 => "初三",
        _ => "一年级",
    };

    /// <summary>
    /// Each problem is drawn independently, so a list may hold duplicates.
    /// </summary>
    public static List<OralProblem> Generate(MathGrade grade, OralTopic topic, int count)
    {
        var list = new List<OralProblem>(count);
        for (int i = 0; i < count; i++) list.Add(GenOne(grade, topic));
        return list;
    }

    private static OralProblem GenOne(MathGrade grade, OralTopic topic)
    {
        // Kinds are rebuilt on every call; only grades 1..4 have their own sets, and all other
        // grades use the two simple kinds.
        var kinds = KindsFor(grade);
        var pool = topic switch
        {
            OralTopic.Add => kinds.FindAll(k => k.Cat.Contains("加法")),
            OralTopic.Sub => kinds.FindAll(k => k.Cat.Contains("减法")),
            OralTopic.Mul => kinds.FindAll(k => k.Cat == "乘法"),
            OralTopic.Div => kinds.FindAll(k => k.Cat.Contains("除法")),
            OralTopic.Mixed => kinds.FindAll(k => k.Cat == "混合"),
            _ => kinds,
        };
        // When a grade has no kind for the chosen topic, any kind of that grade is used instead,
        // so the category may differ from the topic.
        if (pool.Count == 0) pool = kinds;
        var k = pool[RInt(0, pool.Count - 1)];
        // A non-null rem marks a division with remainder; ans is then the integer quotient.
        var (expr, ans, rem) = k.Gen();
        return new OralProblem { Expression = expr, Answer = ans, Category = k.Cat, HasRemainder = rem.HasValue, Remainder = rem ?? 0 };
    }

    private sealed class Kind
    {
        public string Cat = string.Empty;
        public Func<(string expr, int ans, int? rem)> Gen = null!;
    }

    private static Kind K(string cat, Func<(string, int, int?)> gen) => new() { Cat = cat, Gen = gen };

    private static List<Kind> KindsFor(MathGrade g)
    {
        return g switch
        {
            MathGrade.Grade1 => new List<Kind>
            {
                K("加法", Add20), K("加法(不进位)", Add100NC), K("减法", Sub20), K("减法(不借位)", Sub100NB),
            },
            MathGrade.Grade2 => new List<Kind>
            {
                K("加法(进位)", AddCarry), K("减法(退位)", SubCarry), K("乘法", MulTable), K("除法", DivTable), K("除法", DivRem),
                K("混合", Mix2AddMul), K("混合", Mix2MulAdd), K("混合", Mix2MulSub), K("混合", Mix2DivAdd),
            },
            MathGrade.Grade3 => new List<Kind>
            {
                K("加法", AddBig), K("减法", SubBig), K("乘法", MulDigit), K("乘法", Mul2x2),
                K("除法", Div1DigitExact), K("除法", Div1DigitRem),
                K("混合", Mix3ParenMul), K("混合", Mix3AddMul),
            },
            MathGrade.Grade4 => new List<Kind>
            {
                K("加法", AddBig), K("减法", SubBig), K("乘法", Mul3x2), K("除法", Div2DigitExact), K("除法", Div2DigitRem),
                K("混合", Mix4ParenMul), K("混合", Mix4ParenSubMul), K("混合", Mix4MulSub), K("混合", Mix4AddMul), K("混合", Mix4DivAdd),
            },
            _ => new List<Kind>
            {
                K("加法", Add20), K("减法", Sub20)
            },
        };
    }

    // === 一年级 ===
    private static (string, int, int?) Add20() { int a = RInt(1, 19); int b = RInt(1, 20 - a); return ($"{a} + {b} = ?", a + b, null); }
    /// <summary>
    /// Each digit pair sums to at most 9, so no column carries; a 1..8 keeps room for c &gt;= 1.
    /// </summary>
    private static (string, int, int?) Add100NC()
    {
        int a = RInt(1, 8), b = RInt(0, 9);
        int c = RInt(1, 9 - a), d = RInt(0, 9 - b);
        int x = 10 * a + b, y = 10 * c + d;
        return ($"{x} + {y} = ?", x + y, null);
    }
    private static (string, int, int?) Sub20() { int a = RInt(2, 20); int b = RInt(1, a); return ($"{a} - {b} = ?", a - b, null); }
    private static (string, int, int?) Sub100NB()
    {
        // Tens a >= c and ones b >= d, so no borrow occurs and the result is never negative.
        int a = RInt(1, 9), b = RInt(0, 9);
        int c = RInt(0, a);
        int d = RInt(0, b);
        int x = 10 * a + b, y = 10 * c + d;
        return ($"{x} - {y} = ?", x - y, null);
    }

    // === 二年级 ===
    private static (string, int, int?) AddCarry() { int a = RInt(10, 89); int b = RInt(10, 100 - a); return ($"{a} + {b} = ?", a + b, null); }
    /// <summary>
    /// b &lt;= a - 1 keeps the difference at 1 or more; RInt(20, 99) keeps a - 1 &gt;= 11 so the
    /// range is never empty.
    /// </summary>
    private static (string, int, int?) SubCarry() { int a = RInt(20, 99); int b = RInt(11, a - 1); return ($"{a} - {b} = ?", a - b, null); }
    private static (string, int, int?) MulTable() { int a = RInt(2, 9), b = RInt(2, 9); return ($"{a} × {b} = ?", a * b, null); }
    private static (string, int, int?) DivTable() { int a = RInt(2, 9), b = RInt(2, 9); return ($"{a * b} ÷ {b} = ?", a, null); }
    private static (string, int, int?) DivRem()
    {
        // r runs 1..divisor - 1, so the remainder is never 0 and always smaller than the divisor.
        int divisor = RInt(2, 9), quotient = RInt(1, 9), r = RInt(1, divisor - 1);
        return ($"{divisor * quotient + r} ÷ {divisor} = ?", quotient, r);
    }
    private static (string, int, int?) Mix2AddMul() { int a = RInt(2, 9), b = RInt(2, 9), c = RInt(1, 20); return ($"{a} × {b} + {c} = ?", a * b + c, null); }
    private static (string, int, int?) Mix2MulAdd() { int a = RInt(2, 40), b = RInt(2, 9), c = RInt(1, 20); return ($"{a} + {b} × {c} = ?", a + b * c, null); }
    /// <summary>
    /// c &lt;= p keeps the result at 0 or more.
    /// </summary>
    private static (string, int, int?) Mix2MulSub() { int a = RInt(2, 9), b = RInt(2, 9), p = a * b; int c = RInt(1, p); return ($"{a} × {b} - {c} = ?", p - c, null); }
    /// <summary>
    /// p is a multiple of a, so the division part is exact and equals b.
    /// </summary>
    private static (string, int, int?) Mix2DivAdd() { int a = RInt(2, 9), b = RInt(2, 9), p = a * b; int c = RInt(1, 20); return ($"{p} ÷ {a} + {c} = ?", b + c, null); }

    // === 三年级 ===
    private static (string, int, int?) AddBig() { int a = RInt(100, 9999), b = RInt(10, 9999); return ($"{a} + {b} = ?", a + b, null); }
    /// <summary>
    /// b &lt;= a, so the difference is never negative.
    /// </summary>
    private static (string, int, int?) SubBig() { int a = RInt(100, 9999), b = RInt(10, a); return ($"{a} - {b} = ?", a - b, null); }
    private static (string, int, int?) MulDigit() { int a = RInt(10, 999), b = RInt(2, 9); return ($"{a} × {b} = ?", a * b, null); }
    private static (string, int, int?) Mul2x2() { int a = RInt(10, 99), b = RInt(10, 99); return ($"{a} × {b} = ?", a * b, null); }
    /// <summary>
    /// The dividend is built from the answer, so it divides exactly; it can reach 9 × 99 = 891.
    /// </summary>
    private static (string, int, int?) Div1DigitExact() { int a = RInt(2, 9), q = RInt(2, 99); return ($"{a * q} ÷ {a} = ?", q, null); }
    private static (string, int, int?) Div1DigitRem()
    {
        int divisor = RInt(2, 9), q = RInt(2, 30), r = RInt(1, divisor - 1);
        return ($"{divisor * q + r} ÷ {divisor} = ?", q, r);
    }
    private static (string, int, int?) Mix3ParenMul() { int a = RInt(2, 40), b = RInt(2, 40), c = RInt(2, 9); return ($"({a} + {b}) × {c} = ?", (a + b) * c, null); }
    private static (string, int, int?) Mix3AddMul() { int a = RInt(10, 99), b = RInt(2, 9), c = RInt(1, 30); return ($"{a} + {b} × {c} = ?", a + b * c, null); }

    // === 四年级 ===
    private static (string, int, int?) Mul3x2() { int a = RInt(100, 999), b = RInt(10, 99); return ($"{a} × {b} = ?", a * b, null); }
    private static (string, int, int?) Div2DigitExact() { int d = RInt(11, 99), q = RInt(2, 12); return ($"{d * q} ÷ {d} = ?", q, null); }
    private static (string, int, int?) Div2DigitRem()
    {
        // Two-digit divisor, remainder 1..d-1; for d=11, q=2, r=3 the problem reads 25 ÷ 11 with
        // answer 2 remainder 3.
        int d = RInt(11, 99), q = RInt(2, 12), r = RInt(1, d - 1);
        return ($"{d * q + r} ÷ {d} = ?", q, r);
    }
    private static (string, int, int?) Mix4ParenMul() { int a = RInt(2, 50), b = RInt(2, 50), c = RInt(2, 9); return ($"({a} + {b}) × {c} = ?", (a + b) * c, null); }
    /// <summary>
    /// a &gt;= 20 keeps the range 2..a-1 non-empty and the bracket positive.
    /// </summary>
    private static (string, int, int?) Mix4ParenSubMul() { int a = RInt(20, 99), b = RInt(2, a - 1), c = RInt(2, 9); return ($"({a} - {b}) × {c} = ?", (a - b) * c, null); }
    private static (string, int, int?) Mix4MulSub() { int a = RInt(10, 99), b = RInt(2, 9), p = a * b; int c = RInt(1, p); return ($"{a} × {b} - {c} = ?", p - c, null); }
    private static (string, int, int?) Mix4AddMul() { int a = RInt(50, 999), b = RInt(2, 12), c = RInt(1, 50); return ($"{a} + {b} × {c} = ?", a + b * c, null); }
    private static (string, int, int?) Mix4DivAdd() { int d = RInt(11, 99), b = RInt(2, 12), p = d * b; int c = RInt(1, 30); return ($"{p} ÷ {d} + {c} = ?", b + c, null); }
}
