using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages
{
    /// <summary>
    /// 数一数游戏页。
    /// </summary>
    public partial class CountingGamePage : ContentPage
    {
        private readonly CountingGameViewModel _vm;

        public CountingGamePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _vm = new CountingGameViewModel();
            BindingContext = _vm;
            _vm.Start();
        }

        private void OnOptionClicked(object sender, EventArgs e)
        {
            if (sender is not Button btn || btn.CommandParameter is not NumberOption opt) return;
            // While a correct answer waits for the timer, further taps are ignored so the same
            // question cannot be scored twice or queue a second Next.
            if (_vm.IsCorrect) return;

            // 答对 0.5s 后自动下一题
            if (_vm.Submit(opt))
            {
                // The one-shot timer returns false so it fires once; the 500 ms delay keeps the
                // green feedback visible before the next question.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    _vm.Next();
                    return false;
                });
            }
        }

        private async void OnReplay(object sender, EventArgs e)
        {
            _vm.Replay();
        }

        private async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on appearing and removed on disappearing, so a hidden page never reacts
            // to the limit.
            ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
            // The limit may have been reached while this page was hidden, so the lockout is
            // checked here too.
            if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
                _ = GoLockoutAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
        }

        private async void OnLimitReached(object? sender, EventArgs e)
        {
            await GoLockoutAsync();
        }

        private async Task GoLockoutAsync()
        {
            // Skips pushing a second lockout page when one is already on top.
            var top = Navigation.NavigationStack.LastOrDefault();
            if (top is LockoutPage) return;
            await Navigation.PushAsync(new LockoutPage());
        }
    }
}
