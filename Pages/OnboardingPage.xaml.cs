namespace KidsSafeDesktop.Pages;

using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;

public partial class OnboardingPage : ContentPage
{
    private const string AvatarSelectedBg = "#FF7043";
    private const string AvatarNormalBg = "#FFFFFF";
    private readonly ISettingsService _settings;
    private int _step = 1;
    private int _totalSteps = 4;
    private string _avatar = "🐯";
    private readonly List<Border> _avatarBorders = new();
    private static readonly string[] Avatars = { "🐯", "🐼", "🦊", "🐰", "🐨", "🐵", "🦄", "🐶", "🐱", "🐷", "🐸", "🐙" };

    public OnboardingPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _settings = ServiceProvider.Get<ISettingsService>();
        // Next and the dots stop at three steps, so the last Next press finishes setup from step
        // 3.
        _totalSteps = 3;
        BuildAvatarChoices();
        UpdateStep();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        RefreshPermissionStatus();
    }

    private void UpdateStep()
    {
        Step1Panel.IsVisible = _step == 1;
        Step2Panel.IsVisible = _step == 2;
        Step3Panel.IsVisible = _step == 3;
        Step4Panel.IsVisible = _step == 4;

        BackBtn.IsVisible = _step > 1;
        var (title, subtitle) = _step switch
        {
            1 => ("欢迎使用儿童安全桌面", "先设置一个家长密码，只有你知道"),
            2 => ("认识一下小朋友", "起个名字，再选一个喜欢的头像"),
            3 => ("安排每天的使用时间", "合理的时间，保护小眼睛"),
            4 => ("开启防退出保护", "最后一步，让孩子专注在桌面里"),
            _ => ("准备完成", "马上开始吧"),
        };
        StepTitle.Text = title;
        StepSubtitle.Text = subtitle;
        // The label changes once the step reaches the total, where OnNext calls FinishAsync
        // instead of advancing.
        NextBtn.Text = _step >= _totalSteps ? "开始使用 🎉" : "下一步";

        BuildDots();

        if (_step == 4)
            RefreshPermissionStatus();
    }

    private void BuildDots()
    {
        DotsRow.Children.Clear();
        // Dots are rebuilt on every step change. The current one is 22 wide and the others are 8,
        // so step 2 of 3 shows 8, 22, 8.
        for (var i = 1; i <= _totalSteps; i++)
        {
            var active = i == _step;
            DotsRow.Children.Add(new Border
            {
                WidthRequest = active ? 22 : 8,
                HeightRequest = 8,
                StrokeThickness = 0,
                BackgroundColor = Color.FromArgb(active ? AvatarSelectedBg : "#FFCCBC"),
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 4 },
            });
        }
    }

    private void BuildAvatarChoices()
    {
        foreach (var emoji in Avatars)
        {
            // Each tap handler keeps its own emoji, so tapping a border selects that border's
            // avatar.
            var chosen = emoji;
            var border = new Border
            {
                WidthRequest = 56,
                HeightRequest = 56,
                Margin = new Thickness(4),
                StrokeThickness = 2,
                Stroke = Colors.Transparent,
                BackgroundColor = Color.FromArgb(AvatarNormalBg),
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 18 },
                Content = new Label
                {
                    Text = emoji,
                    FontSize = 28,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                },
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => SelectAvatar(chosen);
            border.GestureRecognizers.Add(tap);
            _avatarBorders.Add(border);
            AvatarRow.Children.Add(border);
        }
        // Highlights the default avatar before the user taps anything.
        SelectAvatar(_avatar);
    }

    private void SelectAvatar(string emoji)
    {
        _avatar = emoji;
        // Borders were added in the same order as Avatars, so index i refers to the same emoji in
        // both lists.
        for (var i = 0; i < Avatars.Length; i++)
        {
            var active = Avatars[i] == emoji;
            _avatarBorders[i].Stroke = Color.FromArgb(active ? AvatarSelectedBg : AvatarNormalBg);
            _avatarBorders[i].BackgroundColor = Color.FromArgb(active ? "#FFE0B2" : AvatarNormalBg);
        }
    }

    private void OnLimitChanged(object sender, ValueChangedEventArgs e)
    {
        // Uses the same rounding as the saved DailyLimitMinutes, so the shown minutes match what
        // is stored.
        LimitLabel.Text = $"{Math.Round(e.NewValue)} 分钟";
    }

    private async void OnNext(object sender, EventArgs e)
    {
        // The last step runs no validation. Only step 1 blocks advancing.
        if (_step >= _totalSteps)
        {
            await FinishAsync();
            return;
        }

        switch (_step)
        {
            case 1:
                if (!ValidatePin())
                    return;
                break;
        }

        _step++;
        // Keeps _step within range even if this is reached at the last step.
        if (_step > _totalSteps) _step = _totalSteps;
        UpdateStep();
    }

    private void OnBack(object sender, EventArgs e)
    {
        if (_step <= 1)
            return;
        _step--;
        UpdateStep();
    }

    private bool ValidatePin()
    {
        // An empty Entry can give null Text. Surrounding spaces are trimmed before checking for
        // four digits.
        var pin = (PinBox.Text ?? string.Empty).Trim();
        var confirm = (PinBox2.Text ?? string.Empty).Trim();
        if (pin.Length != 4 || !pin.All(char.IsDigit))
        {
            ShowPinError("请输入 4 位数字密码");
            return false;
        }
        if (pin != confirm)
        {
            ShowPinError("两次输入的密码不一致");
            return false;
        }
        PinError.IsVisible = false;
        return true;
    }

    private void ShowPinError(string message)
    {
        PinError.Text = message;
        PinError.IsVisible = true;
    }

    private async Task FinishAsync()
    {
        // 0）先保存设置并把 onboarding_done 标记置位 —— Kiosk 启动失败也不影响下次启动
        try
        {
            var pin = (PinBox.Text ?? string.Empty).Trim();
            // Stores the PIN only when it has four characters. Step 1 already required four digits
            // plus a matching confirmation.
            if (pin.Length == 4)
                _settings.SetPin(pin);

            var nickname = (NickBox.Text ?? string.Empty).Trim();
            // A blank nickname falls back to a default name so the desktop always has one to show.
            _settings.Current.Nickname = string.IsNullOrWhiteSpace(nickname) ? "小朋友" : nickname;
            _settings.Current.AvatarEmoji = _avatar;
            _settings.Current.DailyLimitMinutes = (int)Math.Round(LimitSlider.Value);
            _settings.Current.GamesEnabled = GamesSwitch.IsToggled;

            // 失败也别挂掉 首次设置页（保底 1.5 秒写入 + 标记）
            await Task.WhenAny(
                _settings.SaveAsync(),
                Task.Delay(1500));

            Preferences.Set("onboarding_done", true);
        }
        catch (Exception ex)
        {
            NavFx.Log(ex);
            // The flag is also set on failure, so setup is marked done even when saving throws.
            Preferences.Set("onboarding_done", true);
        }

        // 1) 直接回到 HomePage —— 不依赖 IKioskService，失败也进得去
        await GoHomeAsync();
    }

    private async Task GoHomeAsync()
    {
        // 淡出 → 切 HomePage
        try
        {
            // A failed fade is ignored so it cannot stop the switch to the home page.
            await this.FadeTo(0, 200);
        }
        catch
        {
            // ignore
        }

        // Replaces the first window's root page with a new navigation stack, so this page cannot
        // be navigated back to. With no window, nothing changes.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var home = new KidsSafeDesktop.Pages.HomePage();
            var nav = new NavigationPage(home);
            var app = Application.Current;
            if (app is not null && app.Windows.Count > 0)
                app.Windows[0].Page = nav;
        });

        // Kiosk 可尝试启用，但即使抛错也不应留在首次设置页
        try
        {
            // Kiosk mode starts only after the home page is in place, and any error is swallowed.
            await ServiceProvider.Get<IKioskService>().EnterKioskAsync();
        }
        catch { }
    }

    private void RefreshPermissionStatus()
    {
    }

    private async void OnRequestOverlay(object sender, EventArgs e)
    {
        await Task.CompletedTask;
    }

    private async void OnRequestBattery(object sender, EventArgs e)
    {
        await Task.CompletedTask;
    }

    private async void OnSetDefaultHome(object sender, EventArgs e)
    {
        await Task.CompletedTask;
    }

    protected override bool OnBackButtonPressed()
    {
        if (_step > 1)
        {
            _step--;
            UpdateStep();
        }
        // Returning true consumes the hardware back press. On step 1 it does nothing, and the page
        // is never left.
        return true;
    }
}
