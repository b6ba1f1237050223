namespace KidsSafeDesktop.Models;

/// <summary>
/// 大魔法·掐指一算 的数学核心（纯确定性、无 UI 依赖，可独立单测）。
///
/// 选定一个整数 1..N，按二进制把 1..N 切到各张卡片；孩子说「有」的所有卡片代号加起来，
/// 就能还原原数。
/// </summary>
public static class MindReadEngine
{
    /// <summary>各张卡的代号：1、2、4、8、16、32。</summary>
    public static readonly int[] Weights = { 1, 2, 4, 8, 16, 32 };

    /// <summary>覆盖 1..max 用几张卡：满足 2^(张数) &gt; max（最多 Weights.Length 张）。</summary>
    public static int CardCountFor(int max)
    {
        // Starts at 1 card; each further card is added only while its weight still fits within
        // max. max 10 gives 4 cards (1,2,4,8), enough for 1..15.
        int count = 1;
        while (count < Weights.Length && Weights[count] <= max) count++;
        return count;
    }

    /// <summary>各档对应的卡片张数。</summary>
    public static int CardCountFor(MindReadLevel level) => CardCountFor((int)level);

    /// <summary>第 i 张卡包含哪些数字（那些「第 i 位是 1」的数）。</summary>
    public static int[][] CardsFor(int max)
    {
        int n = CardCountFor(max);
        var cards = new int[n][];
        for (int i = 0; i < n; i++)
        {
            int p = Weights[i];
            var list = new List<int>();
            // A number appears on card i exactly when bit i is set; 10 appears on cards 2 and 8.
            for (int v = 1; v <= max; v++)
                if ((v & p) != 0) list.Add(v);
            cards[i] = list.ToArray();
        }
        return cards;
    }

    /// <summary>各档对应的卡片内容（孩子按这个摆卡）。</summary>
    public static int[][] CardsFor(MindReadLevel level) => CardsFor((int)level);

    /// <summary>把「哪几张卡说有」还原成数字：把说有的那些卡对应的代号加起来（答案 = 原数）。</summary>
    public static int Reveal(IReadOnlyList<bool> answers)
    {
        int n = 0;
        // Answers beyond the number of weights are ignored; an empty list gives 0.
        for (int i = 0; i < answers.Count && i < Weights.Length; i++)
            if (answers[i]) n += Weights[i];
        return n;
    }

    /// <summary>带步骤：站在说有的那几张卡上（互不相同，大到小），和就是那个数。例如「8 + 2」= 10。</summary>
    public static List<int> Decompose(int number)
    {
        var lit = new List<int>();
        for (int i = 0; i < Weights.Length; i++)
            if ((number & Weights[i]) != 0) lit.Add(Weights[i]);
        // Bits are collected from small to large, then reversed so the largest comes first, as in
        // 8 + 2.
        lit.Reverse();
        return lit;
    }

    /// <summary>「8 + 2」这种摆法，连起来好读。</summary>
    public static string SumText(int number)
    {
        var lit = Decompose(number);
        // Only 0, or values with no bit within the six weights, give an empty list and show "0".
        return lit.Count == 0 ? "0" : string.Join(" + ", lit);
    }

    /// <summary>
    /// 这个还原出来的数，在当前档把卡摆对了没有（而不是乱说的数）：
    /// 在 1..max 之内（下限 1）。超出范围 = 摆卡错了（没用猜测），答错就不会还原出一个夸张的数（「前后一致」校验）。
    /// </summary>
    public static bool IsPlausible(int number, MindReadLevel level) => number >= 1 && number <= (int)level;

    /// <summary>档位显示名。</summary>
    public static string LevelName(MindReadLevel level) => level switch
    {
        MindReadLevel.Easy => "小魔法",
        MindReadLevel.Medium => "中魔法",
        _ => "大魔法",
    };

    /// <summary>档位范围文字：「1 ~ 介绍范围 · N 张卡片」。</summary>
    public static string LevelRangeText(MindReadLevel level) => $"1 ~ {(int)level} · {CardCountFor(level)} 张卡片";

    /// <summary>秘密卡的简介（定义：代号 + 1+2+4+8+...；N 以内最多用 CardCountFor(level) 张卡）。</summary>
    public static string SecretIntro(MindReadLevel level) =>
        $"每张卡片都有一个代号：1、2、4、8、16、32。" +
        $"你想的数字在哪几张卡片上，就把那几张的代号加起来。{(int)level} 以内最多用 {CardCountFor(level)} 张卡，所以一定加得出来。";
}
