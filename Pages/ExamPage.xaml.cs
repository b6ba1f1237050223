using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 模拟考试界面：把一张 ExamPaper 当一场考试来做——计时、逐题作答、
/// 能上一题/下一题/回头检查、最后一次性交卷统一打分，并给出逐题讲解。
/// </summary>
public partial class ExamPage : ContentPage
{
    readonly ExamViewModel _vm;
    readonly Models.ExamPaper _paper;
    IDispatcherTimer? _timer;

    public ExamPage(Models.ExamPaper paper)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _paper = paper;
        _vm = new ExamViewModel();
        BindingContext = _vm;
        TitleLabel.Text = paper.Title;
        _vm.Start(paper);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The timer is created once and reused; OnDisappearing only stops it, so returning to the
        // page resumes counting.
        _timer ??= Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        // Remove before adding so repeated appearances never attach OnTick twice, which would
        // advance the clock two seconds per tick.
        _timer.Tick -= OnTick;
        _timer.Tick += OnTick;
        _timer.Start();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _timer?.Stop();
    }

    void OnTick(object? sender, EventArgs e) => _vm.Tick();

    void OnOptionTapped(object sender, TappedEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not ExamOption option) return;
        _vm.SelectOption(option);
    }

    /// <summary>填空一输完（点空白处/回车）就把答案记上。</summary>
    void OnFillUnfocused(object? sender, FocusEventArgs e) => _vm.CommitFill();
    void OnFillCompleted(object? sender, EventArgs e) => _vm.CommitFill();

    void OnPrev(object? sender, EventArgs e) => _vm.Prev();

    async void OnNext(object? sender, EventArgs e)
    {
        // Commit the fill-in first so a typed answer counts even if the box never lost focus
        // before Next was clicked.
        _vm.CommitFill();
        if (_vm.IsLastQuestion)
        {
            int unanswered = _vm.UnansweredCount;
            if (unanswered > 0)
            {
                bool submit = await DisplayAlert("还有题目没做",
                    $"还有 {unanswered} 道题空着，确定要交卷吗？", "交卷", "继续答题");
                if (!submit) return;
            }
        }

        _vm.Next();
        // Next on the last question submits; stop the clock so the reported time freezes.
        if (_vm.Finished)
            _timer?.Stop();
    }

    async void OnReplay(object? sender, EventArgs e)
    {
        bool go = await DisplayAlert("再做一次", "要清空答案重新做这套卷子吗？", "重新开始", "取消");
        if (!go) return;
        _vm.Start(_paper);
        // Start resets answers, so the stopped timer must be restarted for the new attempt.
        _timer?.Start();
    }

    async void OnBack(object? sender, EventArgs e)
    {
        // After submission nothing is lost by leaving, so no confirmation is asked.
        if (!_vm.Finished)
        {
            bool leave = await DisplayAlert("要离开吗", "现在离开，已写的答案不会保存。", "离开", "继续答题");
            if (!leave) return;
        }
        await Navigation.PopAsync();
    }
}
