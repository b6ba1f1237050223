using KidsSafeDesktop.Models;
using KidsSafeDesktop.Pages;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 学习打卡的「即时鼓励」—— 课程页学完内容后，点角落的「学完了」就立刻打卡、弹出一句有温度的话
/// （比如「又来了，真不错！」），而不是只静静记一笔。
/// 
/// 设计原则：不改动任何一个课程页的逻辑。
/// 只在每个页面第一次挂接时，在它的右下角悬浮一个「学完了」按钮——
///   · 点它 → 打卡记一笔 → 打开鼓励页；
///   · 不点也不影响原来的内容页功能。
/// 用一个弱引用表记录「已挂过按钮的页面」，防止同一张页面被重复挂接。
/// </summary>
public static class LearnCheckIn
{
    /// <summary>用弱引用记已挂过「即时鼓励」按钮的页面，避免重复挂接。</summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Microsoft.Maui.Controls.Page, System.Runtime.CompilerServices.StrongBox<bool>> Attached = new();

    /// <summary>把「即时鼓励」按钮挂到课程页右下角。只挂一次（防止重复注入）。</summary>
    public static void Attach(ContentPage page, string subject, string emoji, string subjectId, int stars = 2, string? detail = null)
    {
        if (page is null) return;
        // A page that already carries the button returns here, so calling Attach again from
        // OnAppearing never stacks a second button.
        if (Attached.TryGetValue(page, out System.Runtime.CompilerServices.StrongBox<bool>? box) && box.Value) return;
        // The page is marked before the button is built, so even if injection later fails or is
        // skipped, this page is never tried again.
        Attached.AddOrUpdate(page, new System.Runtime.CompilerServices.StrongBox<bool>(true));

        // Injection is queued on the main thread because it swaps page.Content; any exception is
        // swallowed so the lesson page keeps working without the button.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            try { InjectButton(page, subject, emoji, subjectId, stars, detail); }
            catch (Exception) { }
        });
    }

    // ── 注入右下角「学完了」按钮 ──
    private static void InjectButton(ContentPage page, string subject, string emoji, string subjectId, int stars, string? detail)
    {
        // A page whose Content is null or not a View gets no button.
        if (page.Content is not View originalContent) return;

        var btn = new Frame
        {
            Padding = new Thickness(14, 8),
            CornerRadius = 22,
            HasShadow = true,
            BackgroundColor = Color.FromArgb("#FFD54F"),
            BorderColor = Color.FromArgb("#F5C518"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 14, 18),
            Content = new Label { Text = "🌟 学完了", FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#4E3B12"), VerticalOptions = LayoutOptions.Center },
            Opacity = 0.94
        };

        // The flag lives in this closure, so each injected button awards stars at most once per
        // page instance.
        bool tapped = false;
        btn.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                if (tapped) return;     // 防抖：只打卡一次，防误触刷星
                tapped = true;

                // 先让按钮本身有明确反馈：变「记录中…」，再打开鼓励页
                ((Microsoft.Maui.Controls.Label)btn.Content!).Text = "⏳ 记录中…";
                // The short delay lets the "recording" text render before the encouragement page
                // is pushed.
                await Task.Delay(60);
                await ShowEncourageAsync(page, subject, emoji, subjectId, stars, detail);

                // 鼓励页打开后，按钮变成「已打卡」淡掉
                ((Microsoft.Maui.Controls.Label)btn.Content!).Text = "✅ 已打卡";
                btn.BackgroundColor = Color.FromArgb("#C8E6C9");
                btn.BorderColor = Color.FromArgb("#A5D6A7");
                await btn.FadeTo(0.55, 250);
            })
        });

        // 用 Grid 把原内容和按钮叠在一起（按钮浮在右下角，不遮住原有内容）
        var grid = new Grid();
        // Content is cleared first so the original view is detached from the page before it is
        // added to the new Grid as a child.
        page.Content = null;            // 交出 Content 所有权
        grid.Add(originalContent);
        // Added after the content, the button sits later in the Grid and draws on top in the same
        // cell.
        grid.Add(btn);
        page.Content = grid;
    }

    /// <summary>记一笔学习打卡，并在页面仍处于栈顶时打开鼓励页。</summary>
    public static async Task ShowEncourageAsync(ContentPage page, string subject, string emoji, string subjectId, int stars, string? detail)
    {
        // The count is read before Award records this check-in, so the first check-in gives times
        // 1.
        int times = StarCenter.CountOf(subjectId) + 1;

        var outcome = new RewardOutcome
        {
            Kind = "learn",
            Emoji = emoji,
            Title = subject,
            Headline = HeadlineFor(times),
            Detail = !string.IsNullOrWhiteSpace(detail)
                ? detail
                : $"今天第 {StarCenter.Recent(80).Count(r => r.Kind == "learn" && r.Time.Date == DateTime.Today) + 1} 次学习",
            Stars = Math.Clamp(stars + 1, 1, 5),
            Award = Math.Clamp(stars, 1, 5),
            Encourage = EncourageFor(times, subject),
            NextTip = NextTipFor(subject),
            SourceId = subjectId
        };

        // The award is recorded even when the page is no longer on top and the encouragement page
        // is not shown.
        var award = StarCenter.Award("learn", subjectId, subject, emoji, outcome.Award, detail ?? "", false);

        // Pushes only when this page is still top of the stack, so a late tap after navigating
        // away does not push over another page.
        if (page.Navigation.NavigationStack.LastOrDefault() == page)
            await page.Navigation.PushAsync(new EncouragePage(outcome, award, null), false);
    }

    /// <summary>
    /// Arms are tried in order, so 3 and 4 fall to "&lt; 5" and 5 to 9 to "&lt; 10".
    /// </summary>
    private static string HeadlineFor(int times) => times switch
    {
        1 => "第一次打卡，很棒！",
        2 => "又来了，真不错！",
        < 5 => "坚持的样子最好看",
        < 10 => "你已经很熟练了",
        _ => "学习小达人！"
    };

    private static string EncourageFor(int times, string subject) => times switch
    {
        1 => "第一次在「" + subject + "」打卡成功。刚开始不用求多，能坐下来就是胜利。",
        2 => "第二次来，说明这件事开始变成习惯了。",
        < 5 => $"第 {times} 次了。习惯就是这样，一次一次攒出来的。",
        < 10 => $"已经第 {times} 次了，你比很多小朋友都更有耐心。",
        _ => "你在这件事上花的时间，都会变成你自己的本事。"
    };

    /// <summary>
    /// Subjects are matched by exact display name; anything else gets the general tip.
    /// </summary>
    private static string NextTipFor(string subject) => subject switch
    {
        "古诗学习" => "试着不看屏幕，把刚才那首诗背给爸爸妈妈听。",
        "英语学习" => "把今天学的单词读三遍，再指着身边的物品说一遍。",
        "口诀乐园" => "拍着手念一遍，节奏能帮记忆。",
        "身体百科" => "考考自己：刚才看到的器官，能说出它的作用吗？",
        "安全知识" => "把今天学到的一条安全知识，讲给家里人听。",
        "科学实验室" => "想一想：如果换一个条件，结果会不一样吗？",
        "眼保健操" => "做完记得看看窗外远处，让眼睛也休息一下。",
        "语音训练" => "对着镜子再说一遍，注意嘴型。",
        "故事屋" => "试着用一句话讲讲这个故事讲了什么。",
        _ => "合上屏幕，用自己的话把刚学的说一遍。"
    };
}
