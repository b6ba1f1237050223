/*
 * Runs the whole program the way a user would, by tapping numbered or labelled controls through an
 * AppSession and checking the screen text, the current page and what ends up saved. A new session
 * starts at the consent page, while AtHome starts one that is already past onboarding with a known
 * nickname and PIN. Relaunch starts a second program on the same data folder to act as a returning
 * user. Saved reads settings back through a fresh SettingsService, Printed captures what the
 * launcher and speech code write to the console, and Tile paces taps on Home tiles.
 */
using System.Text.RegularExpressions;
using KidsSafeDesktop.Helpers;

namespace KidsSafeDesktop.Tests;

public class StartTests
{
    [Fact]
    public void FirstRunGoesThroughConsentAndOnboardingToHome()
    {
        using var s = AppSession.AtHome();
        // The nickname that AtHome's onboarding entered is shown on Home.
        Assert.Contains("小星星", s.Screen);
    }

    [Fact]
    public void ConsentOpensThePolicyAndTheSdkListWithTheirLinks()
    {
        using var s = new AppSession();
        s.Do("隐私政策");
        s.Expect("PrivacyPolicyPage");
        Assert.Contains("儿童安全桌面 · 隐私政策", s.Screen);
        s.Do("查看第三方 SDK 清单");
        s.Expect("ThirdPartySdkPage");
        // Find gives the number of the first control with that label; tapping it must make the
        // launcher print an open line.
        var printed = Printed(() => s.Do(s.Find("查看该 SDK 官方隐私政策")));
        Assert.Contains("[Launcher] open https://", printed);
        // Numbers lists every control with that label, so Last picks the final SDK entry.
        s.Do(s.Numbers("查看该 SDK 官方隐私政策").Last());   // the self-hosted server has no policy page
        Assert.Contains("没有官方隐私政策页面", s.Screen);
        s.Do("知道了");
        s.Do("返回隐私政策");   // pops back to the policy page under it
        s.Expect("PrivacyPolicyPage");
        s.Do("返回上一页");
        s.Expect("PrivacyConsentPage");
    }

    [Fact]
    public void DisagreeingAsksAgainThenExitsWithoutRecordingConsent()
    {
        using var s = new AppSession();
        s.Do("暂不同意");
        s.Do("再看看条款");
        s.Expect("PrivacyConsentPage");
        s.Do("暂不同意");
        s.Do("退出");
        // Exited is given 5 s to signal that the program has ended.
        Assert.True(s.Driver.Exited.Wait(TimeSpan.FromSeconds(5)));
        var prefs = Path.Combine(s.DataDir, "preferences.json");
        // A missing preferences file also passes, because declining may never write preferences at
        // all.
        Assert.False(File.Exists(prefs) && File.ReadAllText(prefs).Contains("privacy_agreed"));
    }

    [Fact]
    public void OnboardingRefusesBadPinsAndSavesTheChoices()
    {
        using var s = new AppSession();
        s.Do("同意并继续");
        s.Expect("OnboardingPage");
        // Onboard fills the PIN and its confirmation: first a mismatch, then a non-digit PIN, and
        // each keeps the page on the PIN step with its own message.
        s.Onboard("1234", "4321");
        s.Do("下一步");
        Assert.Contains("两次输入的密码不一致", s.Screen);
        s.Onboard("12a4", "12a4");
        s.Do("下一步");
        Assert.Contains("请输入 4 位数字密码", s.Screen);
        s.Onboard("2468", "2468");
        s.Do("下一步");
        // The "number = text" form sets the value of the control with that number.
        s.Do(s.Find("(entry)") + " = 小月亮");
        s.Do("🦊");
        s.Do("下一步");
        s.Do(s.Find("(slider)") + " = 30");
        // Turning this switch off disables games, which is why the games tile is missing from Home
        // at the end.
        s.Do(s.Find("(switch)") + " = off");
        s.Do("开始使用 🎉");
        s.Expect("HomePage");
        Assert.Contains("(tap) 🦊\n", s.Screen);   // the chosen avatar, not the name's
        var saved = Saved();
        // All four choices are read back from storage, not from the running program.
        Assert.Equal((30, false, "小月亮", "🦊"), (saved.DailyLimitMinutes, saved.GamesEnabled, saved.Nickname, saved.AvatarEmoji));
        Assert.True(s.Get<ISettingsService>().VerifyPin("2468"));
        Assert.DoesNotContain("游戏乐园", s.Screen);
    }

    [Fact]
    public void ReturningUserSkipsConsentUntilTheParentRevokesIt()
    {
        using var s = AppSession.AtHome();
        // The first program is shut down before another one starts on its data folder.
        s.Driver.Shutdown();
        Relaunch(s, again =>
        {
            again.Expect("HomePage", 10);
            Assert.Contains("小星星", again.Screen);
            Assert.Contains("[full screen, on top", again.Screen);   // the splash entered kiosk mode
            Assert.True(again.Get<IScreenTimeService>().Remaining < TimeSpan.FromMinutes(60));
            again.OpenParentDashboard();
            again.Do("撤回隐私授权");
            again.Do("确认撤回");
            again.Do("好的");
            Assert.Contains("尚未同意当前版本的隐私政策", again.Screen);
        });
        // A third launch on the same folder must ask for consent again, but it must not repeat
        // onboarding.
        Relaunch(s, third =>
        {
            third.Expect("PrivacyConsentPage");
            third.Do("同意并继续");
            third.Expect("HomePage", 10);   // onboarding stays done
        });
    }

    [Fact]
    public void EveryHomeTileOpensItsPage()
    {
        using var s = AppSession.AtHome();
        // A clock in HH:mm form is on Home.
        Assert.Matches(new Regex(@"\b\d{2}:\d{2}\b"), s.Screen);
        Assert.DoesNotContain("🔄", s.Screen);   // no weather can be had here: the card stays hidden
        s.OpenParentDashboard();
        s.Do(s.Numbers("(switch)").Last() + " = on");   // 允许在线内容
        s.Do("保存设置");
        s.Expect("HomePage");
        // Tiles are tappable lines that contain " · ", and the tile name is the text after the
        // last " · ": a line ending in " · Name" gives "Name".
        var tiles = s.Screen.Split('\n').Where(l => l.Contains("(tap)") && l.Contains(" · "))
            .Select(l => l[(l.LastIndexOf(" · ") + 3)..].Trim()).ToList();
        // With online content allowed, Home shows 19 tiles.
        Assert.Equal(19, tiles.Count);
        foreach (var tile in tiles)
        {
            Tile(s, tile);
            // The tile name is passed as the failure message, so a tile that never leaves Home is
            // named in the report.
            Assert.True(s.Driver.WaitUntil(() => s.Driver.CurrentPage is not Pages.HomePage, TimeSpan.FromSeconds(5)), tile);
            s.Do("back");
            s.Expect("HomePage");
        }
        // The driver must have recorded no errors across all the tile openings.
        Assert.Empty(s.Driver.Errors);
    }

    [Fact]
    public void ThemePickerPicksAThemeAndReturns()
    {
        using var s = AppSession.AtHome();
        s.Do("🎨");
        s.Expect("ThemePickerPage");
        s.Do("蓝天");
        s.Expect("HomePage");
        // The chosen theme's background image is on screen, and ThemeId "sky" is saved.
        Assert.Contains("theme_sky.png", s.Screen);
        Assert.Equal("sky", Saved().ThemeId);
    }

    [Fact]
    public void AllowedAppShowsOnHomeAndLaunches()
    {
        using var s = AppSession.AtHome();
        s.OpenParentDashboard();
        // The app's check box is the control numbered one after its label.
        s.Do((int.Parse(s.Find("儿童学习网")) + 1).ToString());   // its check box
        s.Do("保存设置");
        s.Expect("HomePage");
        var printed = Printed(() => Tile(s, "儿童学习网"));
        Assert.Contains("[Launcher] open https://kids.nationalgeographic.com", printed);
        // Launching the allowed app leaves no dialog pending.
        Assert.Null(s.Driver.PendingDialog);
        Assert.Equal("儿童学习网", Saved().AllowedApps.Single().Name);
    }

    [Fact]
    public void ParentGateRefusesAWrongPinAndLetsInWithoutOne()
    {
        using var s = AppSession.AtHome();
        s.Do("家长");
        s.Do(s.Find("(entry)") + " = 9999");
        s.Do("进入");
        Assert.Contains("密码不对", s.Screen);
        s.Expect("ParentGatePage");
        s.Do(s.Find("(entry)") + " = " + AppSession.Pin);
        s.Do("进入");
        s.Expect("ParentDashboardPage");
        // The stack holds the same 3 pages with the gate here and without it below, so the gate
        // page does not stay beneath the dashboard.
        Assert.Equal(3, s.OnUi(() => s.Driver.CurrentPage!.Navigation.NavigationStack.Count));   // one dashboard
        s.Do("← 主页");
        s.Expect("HomePage");
        // With the PIN cleared, the parent button goes straight to the dashboard.
        s.OnUi(() => { ServiceProvider.Get<ISettingsService>().SetPin(""); return 0; });
        s.Do("家长");
        s.Expect("ParentDashboardPage");
        Assert.Equal(3, s.OnUi(() => s.Driver.CurrentPage!.Navigation.NavigationStack.Count));
    }

    [Fact]
    public void DashboardRefusesAShortPinAndKeepsANewOne()
    {
        using var s = AppSession.AtHome();
        s.OpenParentDashboard();
        // A two-digit PIN is refused and the dashboard stays open; 8642 is then kept and works at
        // the gate.
        s.Do(s.Find("(entry)") + " = 12");   // 新密码
        s.Do("保存设置");
        Assert.Contains("密码至少需要 4 位", s.Screen);
        s.Expect("ParentDashboardPage");
        s.Do(s.Find("(entry)") + " = 8642");
        s.Do("保存设置");
        s.Expect("HomePage");
        s.Do("家长");
        s.Do(s.Find("(entry)") + " = 8642");
        s.Do("进入");
        s.Expect("ParentDashboardPage");
    }

    [Fact]
    public void DashboardChangesLimitEyeCareSitesAndLeaderboardAndSaves()
    {
        using var s = AppSession.AtHome();
        var board = s.Get<ILeaderboardService>();
        // A score is recorded first so that clearing the leaderboard has something to remove.
        s.OnUi(() => board.Record(new ScoreEntry { Game = GameType.Maze, Difficulty = GameDifficulty.Easy, Score = 5, MaxScore = 10, Date = DateTime.Now }));
        s.OpenParentDashboard();
        s.Do(s.Find("(stepper)") + " = 45");
        s.Do(s.Find("(switch)") + " = on");   // 常开护眼
        s.Do(s.Find("(slider)") + " = 0.5");   // 滤镜强度: the status line follows at once
        // The expected text is built from EyeCareRules.ToOpacity(0.5) rounded to a whole percent,
        // so the test follows the rule rather than a fixed number.
        Assert.Contains($"常开，{(int)Math.Round(EyeCareRules.ToOpacity(0.5) * 100)}% 遮罩", s.Screen);
        // The site entry is found by its placeholder text.
        s.Do(s.Find("https://example.com") + " = kids.example.com");
        s.Do("添加");
        s.Do("清空排行榜");
        Assert.Contains("排行榜已清空", s.Screen);
        s.Do("保存设置");
        s.Expect("HomePage");
        // Tinted looks for a visible Rectangle in the window's root Grid, the overlay that eye
        // care shows.
        Assert.True(Tinted(s));
        var saved = Saved();
        Assert.Equal((45, true, "kids.example.com"), (saved.DailyLimitMinutes, saved.EyeCareEnabled, saved.AllowedSites.Single()));
        Assert.Empty(s.OnUi(() => board.GetTop(GameType.Maze)));
        s.OpenParentDashboard();
        s.Do(s.Find("(switch)") + " = off");
        s.Do("保存设置");
        s.Expect("HomePage");
        Assert.False(Tinted(s));
    }

    [Fact]
    public void DiagnosticsShowsRefreshesAndCopiesTheLogs()
    {
        using var s = AppSession.AtHome();
        Directory.CreateDirectory(DiagLog.Dir);   // DiagLog keeps the process's first data folder, gone after its test
        DiagLog.Append("crash.log", "测试崩溃记录");
        s.OpenParentDashboard();
        s.Do("打开诊断日志");
        s.Expect("DiagnosticsPage");
        Assert.Contains("测试崩溃记录", s.Screen);
        // This line is written after the page has opened, so it may only appear once Refresh is
        // pressed.
        DiagLog.Append("nav.log", "刷新后才看得到");
        s.Do("刷新");
        Assert.Contains("刷新后才看得到", s.Screen);
        s.Do("复制全部");
        Assert.Contains("已复制", s.Screen);
        // The clipboard is read on the UI thread, and Result waits for its text.
        Assert.Contains("刷新后才看得到", s.OnUi(() => Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync()).Result);
    }

    [Fact]
    public void ReplayedOnboardingSetsANewPin()
    {
        using var s = AppSession.AtHome();
        s.OpenParentDashboard();
        s.Do("重新查看新手引导");
        s.Expect("OnboardingPage");
        // Only the PIN changes: the two presses of the next button pass the profile and limit
        // steps as they are.
        s.Onboard("5678", "5678");
        s.Do("下一步");
        s.Do("下一步");
        s.Do("开始使用 🎉");
        s.Expect("HomePage");
        Assert.True(s.Get<ISettingsService>().VerifyPin("5678"));
    }

    [Fact]
    public void DashboardExitEndsTheProgram()
    {
        using var s = AppSession.AtHome();
        s.OpenParentDashboard();
        s.Do("退出模式");
        s.Do("确定");
        // Exit takes effect only after the confirm dialog, and the program must end within 5 s.
        Assert.True(s.Driver.Exited.Wait(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void AccountPageSavesNameAndAvatarOffline()
    {
        using var s = AppSession.AtHome();
        s.Do("离线模式");
        s.Expect("AccountPage");
        Assert.Contains("当前：离线模式", s.Screen);
        Assert.Contains("(entry) \"小星星\"", s.Screen);   // what onboarding saved
        s.Do("🐼");
        s.Do("保存资料");
        Assert.Contains("资料已保存", s.Screen);
        s.Do("返回");
        s.Expect("HomePage");
        Assert.Contains("小星星", s.Screen);
        s.Do(s.Find("(tap) 🐼"));   // Home's rename keeps the avatar
        s.Do("小红");
        Assert.Contains("(tap) 🐼\n", s.Screen);
        Assert.Contains("小红", s.Screen);
        // Name and avatar are both read back from storage.
        Assert.Equal(("小红", "🐼"), (Saved().Nickname, Saved().AvatarEmoji));
    }

    [Fact]
    public void UsedUpDayLocksEvenAfterARestartUntilTheParentAddsTime()
    {
        using var s = AppSession.AtHome();
        s.OnUi(() =>
        {
            var settings = ServiceProvider.Get<ISettingsService>();
            // A 1-minute limit with 58 used seconds leaves 2 s, so the lockout follows soon after.
            settings.Current.DailyLimitMinutes = 1;
            settings.SaveAsync().Wait();
            Microsoft.Maui.Storage.Preferences.Default.Set("kids_used_" + DateTime.Now.ToString("yyyyMMdd"), 58.0);
            return 0;
        });
        s.Expect("LockoutPage");
        // Back cannot leave the lockout page.
        s.Do("back");
        s.Expect("LockoutPage");
        s.Driver.Shutdown();
        Relaunch(s, again =>
        {
            // The used-up day is kept across the restart, so the program opens on the lockout
            // page.
            again.Expect("LockoutPage", 10);
            again.Do("家长进入");
            again.Expect("ParentGatePage");
            again.Do(again.Find("(entry)") + " = " + AppSession.Pin);
            again.Do("进入");
            again.Expect("ParentDashboardPage");
            // Raising the limit to 30 minutes lets the Home tiles open pages again.
            again.Do(again.Find("(stepper)") + " = 30");
            again.Do("保存设置");
            again.Expect("HomePage");
            Tile(again, "学习天地");
            again.Expect("LearnWorldPage");
        });
    }

    [Fact]
    public void HelpOpensFromHomeAndFromTheAudioPlayer()
    {
        Environment.SetEnvironmentVariable("KIDSSAFE_TTS_VOICES", "none");   // a Windows without speech packs
        try
        {
            using var s = AppSession.AtHome();
            if (s.Driver.PendingDialog != null) s.Do("知道了");   // Home's one-time "no voice" notice
            // The assignment's value serves as OnUi's result.
            s.OnUi(() => ServiceProvider.Get<ISettingsService>().Current.OnlineContentEnabled = true);
            Tile(s, "操作帮助");
            s.Expect("HelpPage");
            Assert.Contains("未检测到语音包", s.Screen);
            // Reading the help aloud makes the speech code print a TTS line.
            Assert.Contains("[TTS", Printed(() => s.Do("读给我听")));
            s.Do("常见问题");
            Assert.Contains("忘记家长验证怎么办", s.Screen);
            s.Do("back");
            Tile(s, "听一听");
            s.Expect("MediaHubPage");
            s.Do("不挑食的小狮子");
            s.Expect("AudioPlayerPage");
            // The install-guide link appears some time after the player opens, so the test waits
            // for it.
            Assert.True(s.Driver.WaitUntil(() => s.Screen.Contains("查看语音安装指引")));
            s.Do("查看语音安装指引");
            s.Expect("HelpPage");
        }
        finally
        {
            // Cleared in finally so the override never reaches later tests in the process.
            Environment.SetEnvironmentVariable("KIDSSAFE_TTS_VOICES", null);
        }
    }

    /// <summary>Home's tiles drop a tap that comes within 400 ms of the last one.</summary>
    private static void Tile(AppSession s, string name)
    {
        // A pause of 0.45 s is just over the 400 ms window, so this tap is not dropped as a
        // repeat.
        s.Do("wait 0.45");
        s.Do(name);
    }

    /// <summary>Starts the program again on the same data folder (a returning user).</summary>
    private static void Relaunch(AppSession first, Action<AppSession> run)
    {
        // The new session reuses the first session's data folder.
        var again = new AppSession(first.DataDir);
        // Shutdown sits in finally so that a failing check still stops the second program.
        try { run(again); }
        finally { again.Driver.Shutdown(); }
    }

    private static ChildSettings Saved()
    {
        // A fresh service reads what is on disk, not the running program's in-memory settings.
        var settings = new SettingsService();
        settings.LoadAsync().Wait();
        return settings.Current;
    }

    /// <summary>
    /// Runs on the UI thread because it inspects WinUI elements of the platform window.
    /// </summary>
    private static bool Tinted(AppSession s) => s.OnUi(() =>
        s.Driver.PlatformWindow?.Content is Microsoft.UI.Xaml.Controls.Grid grid
        && grid.Children.OfType<Microsoft.UI.Xaml.Shapes.Rectangle>().Any(r => r.Visibility == Microsoft.UI.Xaml.Visibility.Visible));

    /// <summary>What the stand-ins (launcher, speech) print while the action runs.</summary>
    private static string Printed(Action action)
    {
        var old = Console.Out;
        var text = new StringWriter();
        // The writer is synchronized, so console writes from other threads during the action are
        // serialized.
        Console.SetOut(TextWriter.Synchronized(text));
        try { action(); }
        finally { Console.SetOut(old); }
        // Console output was restored in finally, even if the action threw, before the captured
        // text is returned.
        return text.ToString();
    }
}
