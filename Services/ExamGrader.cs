using System.Globalization;
using System.Text;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
///   客户端判卷（v0.2.7）：标准答案与作答都归一化后再比，容忍常见书写差异。
///   填空题标准答案可用 <c>|</c> 分隔多个"都算对"的形式（如 <c>2|2.0|二</c>）。
/// </summary>
public static class ExamGrader
{
    public static bool IsCorrect(ExamQuestion question, string userAnswer)
    {
        var user = Normalize(userAnswer);
        // A blank answer, such as a timed-out question, is always wrong even if the standard
        // answer normalizes to empty.
        if (user.Length == 0) return false;   // 没答当错（单题倒计时到点不算对）
        bool ok;
        if (question.Kind == ExamQuestionKind.Fill)
            ok = MatchFill(question.Answer, user);
        else
            ok = Normalize(question.Answer) == user;
        return ok;
    }

    /// <summary>填空：标准答案/别名逐一匹配，也比对一次纯数值（"2.0" 等于 "2"）。</summary>
    private static bool MatchFill(string standard, string user)
    {
        foreach (var alt in standard.Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            var a = Normalize(alt);
            // An alias that normalizes to empty, such as a quotes-only entry, is skipped so it
            // cannot match.
            if (a.Length == 0) continue;
            if (a == user) return true;
            // Numbers are compared with a 1e-6 tolerance, so "2.0" matches "2" and "0.50" matches
            // ".5".
            if (TryNumber(a, out var an) && TryNumber(user, out var un) && Math.Abs(an - un) < 1e-6)
                return true;
        }
        return false;
    }

    /// <summary>
    ///   归一化：去所有空白与引号、全角字符转半角、
    ///   小写、统一破折号/乘除号/逗号/点号/冒号/分号，去掉末尾的点。
    /// </summary>
    public static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;
        var sb = new StringBuilder(text.Length);
        foreach (var raw in text)
        {
            var c = raw;
            // 全角 ASCII（！-～）→ 半角；全角空格 → 丢弃
            if (c is >= '！' and <= '～') c = (char)(c - 0xFEE0);
            else if (c == '　') continue;
            switch (c)
            {
                case ' ' or '\t' or '\r' or '\n' or '"' or '\'' or '‘' or '’' or '“' or '”'
                    or '「' or '」':
                    continue;
                case '–' or '—' or '－' or '−':
                    c = '-';
                    break;
                case '×' or '＊':
                    c = '*';
                    break;
                case '÷':
                    c = '/';
                    break;
                case '、' or '，':
                    c = ',';
                    break;
                case '。' or '．':
                    c = '.';
                    break;
                case '：':
                    c = ':';
                    break;
                case '；':
                    c = ';';
                    break;
            }
            sb.Append(char.ToLowerInvariant(c));
        }
        // Only trailing dots are removed, so "3." equals "3" while "3.5" is unchanged.
        return sb.ToString().TrimEnd('.');
    }

    private static bool TryNumber(string text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
