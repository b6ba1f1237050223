namespace KidsSafeDesktop.Models;

// 「家长战术箱」内全部文案的数据模型。
// 教家长做的 / 别做的 / 口令替换 / 警示信号，共四个区块。

// ---------- ① 应该做什么 ----------
public class ParentDoTip
{
    /// <summary>
    /// Defaults keep the fields non-null when data leaves them unset.
    /// </summary>
    public string Emoji { get; init; } = "✅";
    public string Title { get; init; } = "";
    public string Detail { get; init; } = "";
    public string Why { get; init; } = "";
}

// ---------- ② 尽量不要做什么 ----------
public class ParentAvoidTip
{
    public string Emoji { get; init; } = "⛔";
    public string Bad { get; init; } = "";
    public string Why { get; init; } = "";
    public string Better { get; init; } = "";
}

// ---------- ③ 口令替换 ----------
public class PhraseSwap
{
    /// <summary>
    /// Bad is the phrase to replace and Good is its suggested replacement.
    /// </summary>
    public string Bad { get; init; } = "";
    public string Good { get; init; } = "";
    public string Why { get; init; } = "";
}

// ---------- ④ 什么时候需要更重视 ----------
public class WarningSign
{
    public string Text { get; init; } = "";
    /// <summary>紧急程度：true = 立刻联系专业人员 / 高优先项，false = 需要留意</summary>
    public bool Urgent { get; init; }

    /// <summary>颜色圆点</summary>
    public string Dot => Urgent ? "🔴" : "🟡";

    /// <summary>文字颜色</summary>
    public Microsoft.Maui.Graphics.Color TextColor => Urgent
        ? Microsoft.Maui.Graphics.Color.FromArgb("#B71C1C")
        : Microsoft.Maui.Graphics.Color.FromArgb("#4E342E");
}
