namespace KidsSafeDesktop.Models;

/// <summary>口诀：乘法口诀、加减法口诀、除法口诀。</summary>
public static class MathRhymeData
{
    /// <summary>
    /// Index is the digit itself, so every lookup must stay within 0..9; Phrase only ever passes
    /// 1..9.
    /// </summary>
    private static readonly string[] D = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };

    /// <summary>
    /// Static initializer runs the three builders once on first use; the list order is the display
    /// order of the topics.
    /// </summary>
    public static readonly List<RhymeTopic> Topics = new() { BuildMultiplication(), BuildAddSub(), BuildDivision() };

    /// <summary>乘积的中文读法（如 12 → 十二、36 → 三十六）。</summary>
    private static string Prod(int p)
    {
        // Only products 1..81 reach here, so the tens branch never needs a hundreds place.
        if (p < 10) return D[p];
        int tens = p / 10, ones = p % 10;
        // Teens drop the leading one, so 12 reads as 十二 rather than 一十二.
        if (tens == 1) return "十" + (ones == 0 ? "" : D[ones]);
        // Round tens drop the ones digit, so 40 reads as 四十 and 36 reads as 三十六.
        return D[tens] + "十" + (ones == 0 ? "" : D[ones]);
    }

    /// <summary>一句口诀（如 三四十二；积小于十时加「得」，如 三一得三）。</summary>
    private static string Phrase(int a, int b) => D[a] + D[b] + (a * b < 10 ? "得" : "") + Prod(a * b);

    /// <summary>
    /// Builds a full 9x9 product grid plus the traditional triangular verse form.
    /// </summary>
    private static RhymeTopic BuildMultiplication()
    {
        var grid = new List<List<string>>();
        for (int row = 1; row <= 9; row++)
        {
            var cells = new List<string>();
            for (int col = 1; col <= 9; col++) cells.Add($"{row}×{col}={row * col}");
            grid.Add(cells);
        }

        var verses = new List<string>();
        for (int row = 1; row <= 9; row++)
        {
            var phrases = new List<string>();
            // Column stops at row, so each verse line only holds pairs with col <= row; row 3
            // gives 三一得三-style phrases for 3×1, 3×2, 3×3.
            for (int col = 1; col <= row; col++) phrases.Add(Phrase(row, col));
            // Two spaces separate phrases within one verse line; verses are then joined by
            // newlines.
            verses.Add(string.Join("  ", phrases));
        }

        return new RhymeTopic
        {
            Emoji = "📚",
            Title = "乘法口诀",
            Color = "#8E24AA",
            Items = new List<RhymeItem>
            {
                new RhymeItem { Kind = "verse", Verse = "从「一一得一」开始，一句一句背下来，算题又快又准！" },
                new RhymeItem { Kind = "grid", Title = "九九乘法表", Grid = grid, Span = 9 },
                new RhymeItem { Kind = "verse", Title = "乘法口诀（小九九）", Verse = string.Join("\n", verses) },
            },
        };
    }

    /// <summary>
    /// The grid only holds addition facts 1..9 plus 1..9, with sums 2..18; subtraction appears only
    /// as text.
    /// </summary>
    private static RhymeTopic BuildAddSub()
    {
        var grid = new List<List<string>>();
        for (int row = 1; row <= 9; row++)
        {
            var cells = new List<string>();
            for (int col = 1; col <= 9; col++) cells.Add($"{row}+{col}={row + col}");
            grid.Add(cells);
        }

        return new RhymeTopic
        {
            Emoji = "➕",
            Title = "加减法口诀",
            Color = "#00897B",
            Items = new List<RhymeItem>
            {
                new RhymeItem
                {
                    Kind = "verse",
                    Title = "凑十歌",
                    Verse = "一九一九好朋友，\n二八二八手拉手，\n三七三七真亲密，\n四六四六一起走，\n五五凑成一双手。\n\n看到 9 想 1，看到 8 想 2，看到 7 想 3，看到 6 想 4，看到 5 想 5。",
                },
                new RhymeItem { Kind = "grid", Title = "10 以内加法表", Grid = grid, Span = 9 },
                new RhymeItem
                {
                    Kind = "list",
                    Title = "减法小窍门",
                    Lines = new List<string>
                    {
                        "减号前面叫「被减数」，减号后面叫「减数」，得数叫「差」。",
                        "从大数里去掉小数，剩下多少就是差。",
                        "10 减几：10-1=9，10-2=8，10-3=7，10-4=6，10-5=5，10-6=4，10-7=3，10-8=2，10-9=1。",
                        "9 减几：9-1=8，9-2=7，9-3=6，9-4=5，9-5=4，9-6=3，9-7=2，9-8=1。",
                        "加法和减法是好朋友：知道 3+5=8，就能算出 8-5=3、8-3=5。",
                    },
                },
            },
        };
    }

    /// <summary>
    /// Rows are built from products, so every cell divides exactly; row 4 starts with 4÷1=4.
    /// </summary>
    private static RhymeTopic BuildDivision()
    {
        var grid = new List<List<string>>();
        for (int quotient = 1; quotient <= 9; quotient++)
        {
            var cells = new List<string>();
            // Dividend is divisor times quotient, so the quotient in each row stays fixed while
            // the divisor runs 1..9.
            for (int divisor = 1; divisor <= 9; divisor++) cells.Add($"{divisor * quotient}÷{divisor}={quotient}");
            grid.Add(cells);
        }

        return new RhymeTopic
        {
            Emoji = "➗",
            Title = "除法口诀",
            Color = "#3949AB",
            Items = new List<RhymeItem>
            {
                new RhymeItem
                {
                    Kind = "verse",
                    Title = "一句话记住除法",
                    Verse = "除法是乘法的好朋友！\n会背乘法口诀，除法也就出来啦——\n因为 3×4=12，所以 12÷3=4、12÷4=3。",
                },
                new RhymeItem { Kind = "grid", Title = "除法表", Grid = grid, Span = 9 },
                new RhymeItem
                {
                    Kind = "list",
                    Title = "除法小窍门",
                    Lines = new List<string>
                    {
                        "除号前面叫「被除数」，后面叫「除数」，得数叫「商」。",
                        "从大往小试：想「几乘除数等于被除数」，那个「几」就是商。",
                        "15÷5=3 是因为 5×3=15；20÷4=5 是因为 4×5=20。",
                        "平均分最直观：把 12 块糖平均分给 3 个小朋友，每人 4 块，就是 12÷3=4。",
                    },
                },
            },
        };
    }
}
