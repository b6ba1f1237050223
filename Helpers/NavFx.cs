namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 页面跳转的「动效 + 稳定性」兜底。
///
/// 目标页构造时若抛异常（资源缺失、数据解析失败、渲染出错……），
/// 本类把错误一律捕获并写进日志，<b>不会闪退，也不弹吓人的提示</b>；
/// 同时提供 <c>PushAfterPressAsync</c>，让「点一下 → 按钮弹回 → 进入新页面」这段<b>动效</b>完整跑完。
///
/// <c>PushAfterPressAsync</c> 必须是 <c>async</c>：如果在事件处理里直接
/// <c>pressed.ScaleTo(...); Push(new XxxPage())</c>，页面构造会<b>在 ScaleTo 还没跑完前</b>就同步执行，
/// 主线程被构造工作霸占，动画来不及画出来——结果就是只看到卡顿，看不到动效。
/// </summary>
public static class NavFx
{
    /// <summary>导航相关异常都写进这份日志，便于定位「某个页面偶尔进不去」。</summary>
    public const string LogFileName = "nav.log";

    /// <summary>
    /// 打开一个目标页。<b>首选这个方法，而不是裸的 <c>PushAsync</c></b>：带完整 try/catch，
    /// 任何异常都只计入日志，页面不会因为目标页构造失败而闪退。
    /// </summary>
    public static async void Push(this INavigation nav, Page page)
    {
        // async void: callers cannot await completion, and every exception must be caught here or
        // it would reach the synchronization context.
        try { await nav.PushAsync(page); }
        catch (Exception ex) { await ReportAsync("进入页面失败", ex); }
    }

    /// <summary>返回上一页。只有栈里不止一个页面时才返回，避免把栈底页面弹出。</summary>
    public static async void PopSafe(this INavigation nav)
    {
        try
        {
            // Pops only while more than one page is on the stack, so the root page is never
            // removed.
            if (nav.NavigationStack.Count > 1)
                await nav.PopAsync();
        }
        catch (Exception ex)
        {
            Log(ex);
        }
    }

    /// <summary>
    /// <b>先让被点的控件把「缩小-回弹」播完，再进入新页面</b>。这是统一的跳转动效入口。
    ///
    /// 不要写成 <c>pressed.ScaleTo(0.9, 60).ContinueWith(_ => Push(page))</c>——
    /// <c>ContinueWith</c> 的延续在线程池线程上执行，WinUI 会抛跨线程访问异常。
    ///
    /// shrinkMs / restoreMs：默认 60/90，页面若有自己的节奏可以传参覆盖。
    /// </summary>
    public static async Task PushAfterPressAsync(this INavigation nav, View? pressed,
                                                 Func<Page> factory, int shrinkMs = 60, int restoreMs = 90)
    {
        try
        {
            if (pressed is not null)
                await UiFx.PopAsync(pressed, shrinkMs, restoreMs);
            // factory runs only after the press animation finishes, so slow page construction
            // cannot freeze the animation; a throwing factory is logged like a failed push.
            await nav.PushAsync(factory());
        }
        catch (Exception ex)
        {
            await ReportAsync("进入页面失败", ex);
        }
    }

    /// <summary>
    /// 给「进入新页面之后还要往下走」的逻辑留一点喘息时间：
    /// 短暂等待一下，让转场先播放起来。
    /// </summary>
    public static Task AfterTransitionAsync(int ms = 120) => Task.Delay(ms);

    /// <summary>把异常写进日志。只记本地日志，<b>不打扰用户</b>。</summary>
    public static async Task ReportAsync(string title, Exception ex)
    {
        // The title is not used; only the exception is logged.
        Log(ex);
        await Task.CompletedTask;
    }

    /// <summary>不经 await 的工具方法：从非异步上下文（构造函数、事件）安全地记一条。</summary>
    public static void Log(Exception ex) => DiagLog.Append(LogFileName, ex.ToString());

    /// <summary>记录一条可读说明，便于对照排查。</summary>
    public static void Log(string message) => DiagLog.Append(LogFileName, message);
}
