using KidsSafeDesktop.Models;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>口算练习页面（主题选择 + 答题 + 结算）。</summary>
public partial class OralPracticePage : ContentPage
{
    private readonly OralPracticeViewModel _vm;

    public OralPracticePage(MathGrade grade, OralTopic topic)
    {
        InitializeComponent();
        Helpers.LearnCheckIn.Attach(this, "口才练习", "🎤", "oral", 2, "完成一次口才练习"); // 进入签到
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new OralPracticeViewModel();
        BindingContext = _vm;
        TitleLabel.Text = OralGenerator.GradeTitle(grade) + " · 口算练习";
        _vm.Start(grade, topic);
    }

    public OralPracticePage() : this(MathGrade.Grade1, OralTopic.All) { }

    private void OnSubmit(object? sender, EventArgs e) => _vm.Submit();
    private void OnEntryCompleted(object? sender, EventArgs e) => _vm.Submit();
    private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakCurrent();

    /// <summary>切换答案符号（±）。</summary>
    private void OnToggleSign(object? sender, EventArgs e)
    {
        var t = (_vm.UserInput ?? string.Empty).Trim();
        // Whitespace is trimmed first and only one leading minus is removed, so " 5 " becomes
        // "-5", "-5" becomes "5", "--5" becomes "-5", and empty or null input becomes "-".
        _vm.UserInput = t.StartsWith('-') ? t.Substring(1) : "-" + t;
        // Focus goes back to the entry so the child can keep typing after tapping ±.
        AnswerEntry.Focus();
    }

    private void OnNext(object? sender, EventArgs e) => _vm.Next();

    private void OnReplay(object? sender, EventArgs e) => _vm.Replay();

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    private void OnTopic(object? sender, EventArgs e)
    {
        // BtnAll, and any sender not matched below, selects All.
        var t = OralTopic.All;
        if (ReferenceEquals(sender, BtnAdd)) t = OralTopic.Add;
        else if (ReferenceEquals(sender, BtnSub)) t = OralTopic.Sub;
        else if (ReferenceEquals(sender, BtnMul)) t = OralTopic.Mul;
        else if (ReferenceEquals(sender, BtnDiv)) t = OralTopic.Div;
        else if (ReferenceEquals(sender, BtnMix)) t = OralTopic.Mixed;

        _vm.SetTopic(t);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var sc = ServiceProvider.Get<Services.IScreenTimeService>();
        // Every subscription here is paired with the removal in OnDisappearing, so returning to
        // this page never adds a second handler.
        sc.LimitReached += OnLimitReached;
        // A limit reached before this page appeared raises no event here, so the current state is
        // checked directly.
        if (sc.IsLockedOut) _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<Services.IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // The event and the check in OnAppearing can both fire, so this stops a second lockout
        // page being pushed.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
