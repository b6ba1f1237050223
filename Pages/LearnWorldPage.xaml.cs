using System.Collections.ObjectModel;
using KidsSafeDesktop.Controls;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

// 学习天地：两种模式 —— 口算练习 / 模拟考试。先选模式，再选年级。
public partial class LearnWorldPage : ContentPage
{
    private readonly LearnWorldViewModel _vm;
    private bool _examMode;                          // 当前模式：false=口算 true=考试

    public LearnWorldPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new LearnWorldViewModel();
        BindingContext = _vm;
        BuildTiles();
        GradesGrid.ItemsSource = _tiles;
        UpdateModeVisuals();
    }

    private readonly ObservableCollection<LauncherItem> _tiles = new();

    // 每个年级用自己的颜色，随模式换 Launch
    private void BuildTiles()
    {
        _tiles.Clear();
        foreach (var g in _vm.Grades)
        {
            // The loop variable is copied into a local so each tile's Launch lambda keeps its own
            // grade; ExamPaperListPage takes a one-based grade, so the enum value is offset by
            // one.
            var grade = g.Grade; // 捕获
            _tiles.Add(new LauncherItem
            {
                Name = g.Title,
                Emoji = g.Emoji,
                Accent = Color.FromArgb(g.Color),
                Launch = _examMode
                    ? () => Nav(new ExamPaperListPage((int)grade + 1))
                    : () => Nav(new OralPracticePage(grade, OralTopic.All))
            });
        }
    }

    // ===== 模式切换 =====
    private void OnModeOral(object sender, EventArgs e) => SetMode(false);
    private void OnModeExam(object sender, EventArgs e) => SetMode(true);

    private void SetMode(bool exam)
    {
        // Re-tapping the current mode returns early, so the tiles aren't rebuilt and the visuals
        // aren't reapplied for nothing.
        if (_examMode == exam) return;
        _examMode = exam;
        // Tiles must be rebuilt because Launch is fixed when each tile is created; changing
        // _examMode alone leaves the old click targets.
        BuildTiles();                   // 只换网格点击行为
        UpdateModeVisuals();
    }

    private void UpdateModeVisuals()
    {
        // 口算 Chip：考试时变浅蓝底
        BtnOral.BackgroundColor = _examMode ? Color.FromArgb("#E3F2FD") : Color.FromArgb("#0288D1");
        BtnOral.TextColor = _examMode ? Color.FromArgb("#0277BD") : Colors.White;
        // 考试 Chip：口算时变浅红
        BtnExam.BackgroundColor = _examMode ? Color.FromArgb("#EF5350") : Color.FromArgb("#FFEBEE");
        BtnExam.TextColor = _examMode ? Colors.White : Color.FromArgb("#C62828");

        HintLabel.Text = _examMode
            ? "选一个年级，进入语文 / 数学 / 英语模拟卷，交卷后自动打分讲错题～"
            : "选一个年级（一年级到初三），做完会帮你批改哦～";
    }

    private void Nav(Page page) => NavFx.Push(Navigation, page);
    private void OnGradeTapped(object? sender, LauncherItem item) => item.Launch?.Invoke();
    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // Subscribing only catches future limit events, so a limit already reached before this
        // page appeared is checked here.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) _ = GoLockoutAsync();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribing while hidden stops a page lower in the stack from also pushing a lockout
        // screen.
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }
    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();
    private async Task GoLockoutAsync()
    {
        // Both the appearing check and the event can fire, so this guard keeps two lockout pages
        // from stacking.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
