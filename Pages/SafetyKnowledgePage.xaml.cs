using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

public partial class SafetyKnowledgePage : ContentPage
{
    private readonly SafetyKnowledgeViewModel _vm;
    public SafetyKnowledgePage()
    {
        InitializeComponent();
        // Records this learning visit once, when the page is constructed.
        LearnCheckIn.Attach(this, "安全知识", "🛡️", "safety", 2, "在安全知识里学自护");
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new SafetyKnowledgeViewModel();
        BindingContext = _vm;
    }

    // 点击主题卡：按压效果后进入对应分类详情页
    private async void OnTopicTapped(object sender, EventArgs e)
    {
        // Only cards bound to a SafetyTopic navigate; other senders are ignored.
        if (sender is View card && card.BindingContext is SafetyTopic topic)
            await NavFx.PushAfterPressAsync(Navigation, card,
                () => new SafetyKnowledgeDetailPage(topic), 60, 90);
    }

    // 点击"闯关"：进入安全知识问答闯关游戏
    private async void OnQuiz(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SafetyQuizGamePage());
    }

    private async void OnBack(object sender, EventArgs e) =>
        await Navigation.PopAsync();

    // 注册时长上限事件（进入锁屏）
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribe on every appearance and unsubscribe in OnDisappearing, so a covered page such
        // as the quiz or detail page underneath never reacts to the limit.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        // 兜底：OnLimitReached 是普通事件订阅，进来时若已锁定就直接跳转
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut) GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e)
        => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // 栈顶已是锁屏页就不再推，避免两个 LockoutPage 叠在栈里。
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
