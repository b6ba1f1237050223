namespace KidsSafeDesktop.Helpers;

/// <summary>阿拉伯数字 → 中文数字读法（算数专用）。超过 9999 自动按万/亿分段。</summary>
public static class ChineseNumber
{
    /// <summary>
    /// Digit names indexed by digit value 0 to 9.
    /// </summary>
    private static readonly string[] D = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
    private static readonly string[] U = { "", "十", "百", "千" };   // 万内单位
    /// <summary>
    /// Group suffixes indexed by group position from the low end: units, ten-thousands,
    /// hundred-millions.
    /// </summary>
    private static readonly string[] BIG = { "", "万", "亿", "万亿" };

    public static string ToChinese(int n)
    {
        if (n == 0) return "零";
        // Negating int.MinValue overflows back to itself, so that single input does not terminate
        // correctly.
        if (n < 0) return "负" + ToChinese(-n);

        string digits = n.ToString();
        int len = digits.Length;
        // 每 4 位一组
        var groups = new List<(int val, int bigIdx)>();
        // Ceiling of len/4: for example 7 digits make 2 groups, "123" and "4567".
        int gCount = (len + 3) / 4;
        for (int g = 0; g < gCount; g++)
        {
            int start = Math.Max(0, len - (g + 1) * 4);
            int end = len - g * 4;
            int val = int.Parse(digits.Substring(start, end - start));
            // Groups are inserted at the front so they run from the highest, and bigIdx counts from
            // the lowest so BIG gets the right suffix.
            groups.Insert(0, (val, g));
        }

        var sb = new System.Text.StringBuilder();
        // An all-zero group is skipped along with its suffix, e.g. 100000000 reads as 一亿 without
        // 万.
        foreach (var (val, bigIdx) in groups)
        {
            if (val == 0) continue;
            // 高位已有内容、本组不足千：中间补「零」（10005 → 一万零五）
            if (sb.Length > 0 && val < 1000) sb.Append('零');
            sb.Append(Four(val));
            if (bigIdx > 0) sb.Append(BIG[bigIdx]);
        }
        return sb.ToString();
    }

    /// <summary>0~9999 的中文读法，处理「一十→十」「N0M→N零M」「0→零」。</summary>
    private static string Four(int n)
    {
        var arr = n.ToString().ToCharArray();
        int len = arr.Length;
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < len; i++)
        {
            int d = arr[i] - '0';
            // unit is the power of ten for this digit inside its 4-digit group, indexing U.
            int unit = len - 1 - i;
            if (d == 0)
            {
                bool more = false;
                for (int j = i + 1; j < len; j++) { if (arr[j] != '0') { more = true; break; } }
                // Consecutive zeros collapse to one 零, and trailing zeros add none: 1001 gives
                // 一千零一, 1000 gives 一千.
                if (more && (sb.Length == 0 || sb[^1] != '零')) sb.Append('零');
            }
            else if (d == 1 && unit == 1 && sb.Length == 0) sb.Append(U[unit]); // 一十 → 十
            else sb.Append(D[d]).Append(U[unit]);
        }
        return sb.ToString();
    }
}
