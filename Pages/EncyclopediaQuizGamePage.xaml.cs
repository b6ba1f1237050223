using System.Linq;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class EncyclopediaQuizGamePage : ContentPage
{
    private readonly EncyclopediaQuizViewModel _vm;
    private readonly List<Button> _optButtons = new();

    public EncyclopediaQuizGamePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _vm = new EncyclopediaQuizViewModel();
        BindingContext = _vm;
        _vm.Start();
        BuildOptionButtons();
        // A round restarted from outside (the reward page's replay) brings new options too.
        _vm.Options.CollectionChanged += (_, _) => LoadOptionsUI();
    }

    private void BuildOptionButtons()
    {
        OptionsStack.Children.Clear();
        _optButtons.Clear();
        // Four buttons are built once and reused for every question; questions with fewer options
        // hide the extras in LoadOptionsUI.
        for (var i = 0; i < 4; i++)
        {
            var btn = new Button
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#004D40"),
                BackgroundColor = Color.FromArgb("#E0F2F1"),
                CornerRadius = 18,
                HeightRequest = 56,
                BorderWidth = 0,
            };
            // Copy the loop index so each handler keeps its own position instead of the final
            // value of i.
            var idx = i;
            btn.Clicked += (_, _) => OnOption(idx);
            OptionsStack.Children.Add(btn);
            _optButtons.Add(btn);
        }
        LoadOptionsUI();
    }

    private void LoadOptionsUI()
    {
        var opts = _vm.Options;
        for (var i = 0; i < _optButtons.Count; i++)
        {
            if (i < opts.Count)
            {
                _optButtons[i].IsVisible = true;
                _optButtons[i].Text = opts[i].Text;
                _optButtons[i].CommandParameter = opts[i];
                _optButtons[i].IsEnabled = true;
                // Reset the colours and enabled state, because OnOption leaves the previous
                // question's buttons green, red or disabled.
                _optButtons[i].BackgroundColor = Color.FromArgb("#E0F2F1");
                _optButtons[i].TextColor = Color.FromArgb("#004D40");
            }
            else
            {
                _optButtons[i].IsVisible = false;
            }
        }
    }

    private void OnOption(int idx)
    {
        // Once a correct answer is in, further taps are ignored; after a wrong answer this check
        // passes, so a second choice can still be submitted until Next resets the state.
        if (_vm.IsCorrect) return;
        var chosen = _vm.Options[idx];
        var ok = _vm.Submit(chosen);
        for (var i = 0; i < _vm.Options.Count; i++)
        {
            _optButtons[i].IsEnabled = false;
            if (_vm.Options[i].IsAnswer)
            {
                _optButtons[i].BackgroundColor = Color.FromArgb("#2E7D32");
                _optButtons[i].TextColor = Colors.White;
            }
            else if (i == idx && !ok)
            {
                _optButtons[i].BackgroundColor = Color.FromArgb("#E53935");
                _optButtons[i].TextColor = Colors.White;
            }
        }
    }

    private void OnSpeak(object? sender, EventArgs e) => _vm.SpeakQuestion();

    private void OnNext(object? sender, EventArgs e)
    {
        _vm.Next();
        // After the last question the options view is hidden, so there is nothing to reload.
        if (!_vm.Finished) LoadOptionsUI();
    }

    private void OnReplay(object? sender, EventArgs e)
    {
        _vm.Replay();
        LoadOptionsUI();
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed here and removed in OnDisappearing so a page that is off screen or popped
        // never navigates on a limit event.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            _ = GoLockoutAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e) => await GoLockoutAsync();

    private async Task GoLockoutAsync()
    {
        // Both the appearing check and the LimitReached event can fire, so skip the push when the
        // lockout page is already on top to avoid stacking two.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
