using System.Collections.ObjectModel;
using KidsSafeDesktop.Controls;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class HomePage : ContentPage
{
    private readonly HomeViewModel _vm;
    /// <summary>
    /// Static, so the voice probe runs at most once per process, even when a new HomePage instance
    /// is created later.
    /// </summary>
    private static bool _ttsProbed;   // 语音探测只做一次，不重复打扰
    // 「听一听／绘本屋」只有联网才可用；离线一律隐藏
    private static readonly HashSet<string> OnlineOnlyEntries =
        new() { "听一听", "星夜故事屋", "电子课本" };
    private readonly ObservableCollection<LauncherItem> _launcherItems = new();

    // 顶部时钟随窗口宽度缩放，按 32/38/44/52 档切；差值比较避免每帧重复设置
    private double _lastClockFont = -1;

    public HomePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        _vm = new HomeViewModel();
        BindingContext = _vm;
        _vm.AppLaunchRequested += OnAppLaunchRequested;
        // The task is discarded because event handlers cannot await. Exceptions from the
        // navigation are not observed here.
        _vm.ParentRequested += (_, _) => _ = GoParentAsync();
        _vm.AccountRequested += (_, _) => _ = GoAccountAsync();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Settings must be loaded before the theme, app list and visibility flags below are read.
        // Otherwise the first screen would use default state.
        await ServiceProvider.Get<ISettingsService>().LoadAsync();   // 先载入设置，首屏和主题都吃正确状态
        ThemeService.Instance.Init();   // 资源未解析时先把底图摆上，避免首帧空白
        // BuildLauncher reads _vm.Apps, GamesVisible and OnlineContentVisible, so the apps must
        // finish refreshing first.
        await _vm.RefreshAppsAsync();
        BuildLauncher();   // 装入桌面宫格，家长改过下次进来立刻生效
        // Width is not yet measured on first appearance, and ApplyResponsiveSpan ignores zero or
        // negative widths. OnSizeAllocated applies the real size later.
        ApplyResponsiveSpan(Width);
        _vm.Start();
        _ = _vm.LoadWeatherAsync();   // 当地天气，后台拉，拿到再填进卡片
        // 全局时间限制：到点立刻锁屏，不是下次回桌面才知道。
        // 只挂在桌面页上，离开时随即卸载。
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // 启动前就已用完（事件在启动页时已发过）：进来就锁。
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) OnLimitReached(this, EventArgs.Empty);
        // Remaining time is recomputed on every return to the desktop, after the limit handler is
        // attached.
        _vm.UpdateRemaining();
        _ = ProbeTtsAsync();   // 语音不可用就弹提示 + 帮助，朗读才不静音
        EyeCare.Refresh();   // 「现在是护眼时间」可能已到点了，先判一次
        _vm.RefreshEyeCare();
    }

    /// <summary>
    /// 探测设备有没有可用的语音（TTS），没有就一次性弹窗引导去语音配置指南。
    /// 用户是学生、语音没了朗读会静音 = 致命，必须让他知道、且有现成的帮助可进。
    /// </summary>
    private async Task ProbeTtsAsync()
    {
        if (_ttsProbed) return;
        // The flag is set before the await. If the page reappears while the probe is still
        // running, it returns early instead of showing a second prompt.
        _ttsProbed = true;

        var (ok, why) = await Tts.ProbeAsync();
        if (ok) return;   // 有语音，安静

        if (await DisplayAlert("语音播报不可用",
            "当前设备未检测到可用的语音包（TTS），朗读功能将无法出声。\n\n" +
            "可以在「操作帮助 → 语音配置」里，按步骤为你的设备安装语音包。\n\n" +
            "诊断信息：" + why,
            "打开帮助", "知道了"))
        {
            await Navigation.PushAsync(new HelpPage());
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _vm.Stop();
        // OnAppearing subscribes on every appearance. Without this removal the handlers would pile
        // up, and one limit event would run OnLimitReached several times.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    /// <summary>
    /// 桌面 = 根首页，返回键不许把孩子退出回封面/登录页。
    /// 返回 true 吞掉这次按键。
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // True consumes the back press, so the child cannot leave the root desktop.
        return true;   // 吞掉：根首页没有「下一层」可去
    }

    /// <summary>
    /// 窗口变宽/变窄时：顶部时钟字号随窗口走（32↔52）。
    /// 宫格自己会按宽度算列数，这里管不着，只管时钟。
    /// 窗口创建早期/最小化会报 0 或负数，一律跳过，免得布局量到一坨怪值。
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        ApplyResponsiveSpan(width);
    }

    private void ApplyResponsiveSpan(double width)
    {
        try
        {
            // NaN and non-positive widths come from an unmeasured or minimized window. They would
            // otherwise fall into the 32 step.
            if (double.IsNaN(width) || width <= 0) return;

            // 时钟字号随窗口走：小窗用手机档，大窗按梯度加大（32→52）
            double clock = width < 420 ? 32
                : width < 520 ? 38
                : width < 720 ? 44
                : 52;

            // _lastClockFont starts at -1, so the first valid width always sets the font. After
            // that, the label is only written when the step changes. For example, resizing from
            // 600 to 700 keeps 44 and skips the write.
            if (Math.Abs(clock - _lastClockFont) >= 0.5)
            {
                _lastClockFont = clock;
                if (ClockLabel != null) ClockLabel.FontSize = clock;
            }
        }
        catch
        {
            // 尺寸计算失败就维持上一次的布局，不影响使用
        }
    }

    private void BuildLauncher()
    {
        // This runs on every appearance. Clearing first avoids duplicate tiles and picks up parent
        // changes.
        _launcherItems.Clear();

        // ---- 内置功能（图标 + 颜色，点击跳到对应页面）----
        AddBuiltIn("🎮", "游戏乐园", "#7E57C2", () => Nav(new GamesHubPage()));
        AddBuiltIn("🎵", "听一听", "#FF8A65", () => Nav(new MediaHubPage()));
        AddBuiltIn("🛡️", "安全知识", "#E53935", () => Nav(new SafetyKnowledgePage()));
        AddBuiltIn("📚", "口诀乐园", "#8E24AA", () => Nav(new MathRhymesPage()));
        AddBuiltIn("📖", "学习天地", "#29B6F6", () => Nav(new LearnWorldPage()));
        AddBuiltIn("📕", "电子课本", "#00897B", () => Nav(new TextbookShelfPage()));
        AddBuiltIn("📜", "古诗学习", "#8D6E63", () => Nav(new PoemWorldPage()));
        AddBuiltIn("🌙", "星夜故事屋", "#3F51B5", () => Nav(new StoryHousePage()));
        AddBuiltIn("✨", "无限想象", "#7B6BFF", () => Nav(new StoryLoomPage()));
        AddBuiltIn("🧹", "家务小英雄", "#F5A623", () => Nav(new ChoreHeroPage()));
        AddBuiltIn("💗", "关爱中心", "#EC407A", () => Nav(new CareCenterPage()));
        AddBuiltIn("🔐", "我的日记", "#5E35B1", () => Nav(new DiaryPage()));
        AddBuiltIn("🔤", "英语学习", "#7E57C2", () => Nav(new EnglishWorldPage()));
        AddBuiltIn("🗣️", "语音训练", "#AB47BC", () => Nav(new NsfdPage()));
        AddBuiltIn("🌱", "特需关爱", "#00897B", () => Nav(new SpecialHubPage()));
        AddBuiltIn("🚀", "科学实验室", "#00B8D4", () => Nav(new ScienceLabPage()));
        AddBuiltIn("👀", "眼保健操", "#26A69A", () => Nav(new EyeExercisePage()));
        AddBuiltIn("🧍", "身体百科", "#EF6C00", () => Nav(new BodyEncyclopediaPage()));
        AddBuiltIn("❓", "操作帮助", "#5C6BC0", () => Nav(new HelpPage()));

        // ---- 桌面应用（家长添加的应用）----
        foreach (var app in _vm.Apps)
            _launcherItems.Add(LauncherItem.FromApp(app));

        // The source is assigned after the collection is filled. The empty hint counts built-in
        // tiles too, so it only shows when everything is hidden and no apps exist.
        AppsGrid.ItemsSource = _launcherItems;
        if (EmptyHint != null)
            EmptyHint.IsVisible = _launcherItems.Count == 0;
    }

    // 游戏乐园是否出现由家长开关；联网内容离线时隐藏
    private void AddBuiltIn(string emoji, string name, string accent, Action launch)
    {
        // These checks match the display name exactly. Renaming a tile in BuildLauncher, or in
        // OnlineOnlyEntries, silently removes the filter.
        if (name == "游戏乐园" && !_vm.GamesVisible) return;
        if (OnlineOnlyEntries.Contains(name) && !_vm.OnlineContentVisible) return;
        _launcherItems.Add(new LauncherItem
        {
            Name = name,
            Emoji = emoji,
            Accent = Color.FromArgb(accent),
            Launch = launch,
        });
    }

    private void Nav(Page page)
    {
        // 统一转场入口
        NavFx.Push(Navigation, page);
    }

    private async void OnLauncherTapped(object? sender, LauncherItem? item)
    {
        if (item == null) return;

        if (item.App != null)
        {
            // 桌面应用：调 Launcher
            _vm.RequestLaunch(item.App);
        }
        else if (item.Launch != null)
        {
            // Launch constructs the target page, so a constructor exception lands here and is
            // shown to the child instead of crashing.
            try { item.Launch(); }
            catch (Exception ex) { await DisplayAlert("打不开", $"这个功能暂时无法打开：{ex.Message}", "好的"); }
        }
    }

    private async void OnThemeTapped(object? sender, EventArgs e) =>
        await NavFx.PushAfterPressAsync(Navigation, sender as View, () => new ThemePickerPage(), 60, 90);

    private void OnWeatherTapped(object? sender, EventArgs e)
    {
        if (sender is View v) UiFx.Pop(v);   // 瞬间反馈
        // 点一下：再拉一次天气
        _ = _vm.LoadWeatherAsync();
    }

    private async void OnAccountTapped(object? sender, EventArgs e) => await GoAccountAsync(sender as View);

    /// <summary>跳账号页：先给按下的入口一个按压反馈再 push。</summary>
    private async Task GoAccountAsync(View? pressed = null) =>
        await NavFx.PushAfterPressAsync(Navigation, pressed, () => new AccountPage());

    private async void OnAvatarTapped(object? sender, EventArgs e)
    {
        if (sender is View v) UiFx.Pop(v);

        // The default nickname is not pre-filled, so the child starts from an empty box rather
        // than editing the placeholder.
        var current = _vm.Nickname == "小朋友" ? string.Empty : _vm.Nickname;
        var name = await DisplayPromptAsync("你的名字", "给自己起一个可爱的名字吧～",
            "确定", "取消", "例如：小星星", maxLength: 8, initialValue: current);
        // Null means the prompt was cancelled. An empty string still counts as a submitted name
        // and is saved.
        if (name != null)
        {
            await _vm.SetNicknameAsync(name);
            ServiceProvider.Get<ISoundService>().PlayCorrect();
        }
    }

    private async void OnAppLaunchRequested(object? sender, AppItem app)
    {
        try { await ServiceProvider.Get<IAppLauncherService>().LaunchAsync(app); }
        catch (Exception ex) { await DisplayAlert("打不开", $"这个应用暂时无法启动：{ex.Message}", "好的"); }
    }

    private async void OnParentClicked(object? sender, EventArgs e) => await GoParentAsync();

    private async void OnParentTapped(object? sender, EventArgs e)
    {
        if (sender is View v) UiFx.Pop(v);   // 瞬间反馈：必须在 await 前动画，否则会被吞掉
        await GoParentAsync();
    }

    private async Task GoParentAsync() =>
        await Navigation.PushAsync(new ParentGatePage());

    private async void OnLimitReached(object? sender, EventArgs e)
    {
        // 已经锁着就别再叠一层
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
