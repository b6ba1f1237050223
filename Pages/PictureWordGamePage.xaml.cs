using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;

namespace KidsSafeDesktop.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureWordGamePage : ContentPage
    {
        private readonly PictureWordGameViewModel _vm;

        public PictureWordGamePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _vm = new PictureWordGameViewModel();
            BindingContext = _vm;
            _vm.Start();
        }

        private void OnOptionClicked(object? sender, EventArgs e)
        {
            if (sender is not Button btn || btn.CommandParameter is not WordOption option) return;
            // Once an answer is accepted as correct, further taps are ignored until Next runs, so
            // a fast second tap cannot submit again or queue a second advance.
            if (_vm.IsCorrect) return;
            if (_vm.Submit(option))
            {
                // The 500 ms delay keeps the green feedback visible before moving on; returning
                // false makes the timer fire only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    _vm.Next();
                    return false;
                });
            }
        }

        private async void OnReplay(object? sender, EventArgs e) => _vm.Replay();

        private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakCurrent();

        private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
            if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
                _ = GoLockoutAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here stops a page that is no longer shown from reacting to the limit.
            ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
        }

        private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

        private async Task GoLockoutAsync()
        {
            // LimitReached and the check in OnAppearing can both fire, so a second LockoutPage is
            // not pushed over the first.
            if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
            await Navigation.PushAsync(new LockoutPage());
        }
    }
}
