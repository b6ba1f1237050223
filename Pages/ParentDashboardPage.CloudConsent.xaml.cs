using KidsSafeDesktop.Bridges;
using KidsSafeDesktop.Protected;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
#if ANDROID || IOS
using Microsoft.Maui.Media;
#endif
#if ANDROID
using Android.Content;
using Android.Provider;
#endif
#if WINDOWS && DEBUG
using KidsSafeDesktop.Diagnostics;
#endif
using Microsoft.Maui.Networking;

namespace KidsSafeDesktop.Pages;

public partial class ParentDashboardPage : ContentPage
{
    private readonly ParentDashboardViewModel _vm;
    private bool _loading;

    public ParentDashboardPage(ParentDashboardViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ParentDashboardViewModel.DailyLimitMinutes))
                LimitLabel!.Text = $"{vm.DailyLimitMinutes} 分钟";
        };
        _ = LoadCatalogAsync();
        _ = RefreshPrivacyStateAsync();
    }

    private async Task LoadCatalogAsync()
    {
        if (_loading) return;
        _loading = true;
        CatalogLoading!.IsRunning = CatalogLoading.IsVisible = true;
        CatalogView!.IsVisible = false;
        try
        {
            await _vm.LoadCatalogAsync();
            CatalogView.ItemsSource = _vm.Catalog;
            CatalogView.HeightRequest = Math.Clamp(_vm.Catalog.Count * 56, 160, 360);
        }
        finally
        {
            CatalogLoading.IsRunning = CatalogLoading.IsVisible = false;
            CatalogView.IsVisible = true;
            _loading = false;
        }
    }

    private void OnBackHome(object? sender, EventArgs e) => _ = _vm.BackHomeAsync();

    private async void OnExit(object? sender, EventArgs e)
    {
        if (await DisplayAlert("退出模式", "确认退出家长模式并锁回儿童桌面吗？", "退出", "取消"))
            _vm.ExitParentMode();
    }

    private async void OnAccount(object? sender, EventArgs e) => await Shell.Current.GoToAsync(AppRoutes.CloudAuth);

    private void OnLimitChanged(object? sender, ValueChangedEventArgs e)
    {
        _vm.DailyLimitMinutes = (int)e.NewValue;
        LimitLabel!.Text = $"{_vm.DailyLimitMinutes} 分钟";
    }

    private async Task RefreshPrivacyStateAsync()
    {
        _vm.ConsentText = ConsentLocalStore.ConsentText();
        if (PrivacyStateLabel is not null)
            PrivacyStateLabel.Text = _vm.ConsentText;

        try
        {
            var state = ConsentLocalStore.Load();
            if (!string.IsNullOrWhiteSpace(state.AccessToken) && _vm.EffectiveUseCloud)
            {
                var result = await new CloudConsentClient(AppSettings.NormalizeCloudApiUrl(_vm.CloudApiUrl))
                    .GetConsentAsync(state.AccessToken);
                if (result.Success && result.Data is not null)
                {
                    ConsentLocalStore.ApplyCloudSnapshot(result.Data);
                    _vm.ConsentText = ConsentLocalStore.ConsentText();
                    if (PrivacyStateLabel is not null)
                        PrivacyStateLabel.Text = _vm.ConsentText;
                }
            }
        }
        catch
        {
            _vm.ConsentText = ConsentLocalStore.ConsentText();
        }
    }

    private async void OnOpenPrivacyPolicy(object? sender, EventArgs e)
    {
        _ = RefreshPrivacyStateAsync();
        await Navigation.PushAsync(new PrivacyPolicyPage());
    }

    private async void OnRevokePrivacy(object? sender, EventArgs e)
    {
        var ok = await DisplayAlert(
            "撤回隐私授权",
            "将删除本设备已保存的同意记录，退出家长模式并回到引导页。已授权的教育服务、网站列表和锁机等本机功能会停用，直到重新阅读并同意政策。",
            "撤回",
            "取消");

        if (!ok) return;
        await ConsentCloudSync.RevokeAsync();
        await Shell.Current.GoToAsync($"//{AppRoutes.Onboarding}");
    }

    private async void OnOpenSdkList(object? sender, EventArgs e)
    {
        var log = NativeDiagnostics.OutgoingRequestsReport();
        await DisplayAlert(
            "第三方 SDK / 服务",
            $"{SdkList.Text}\n\n—— 本安装实际出站记录 ——\n{log}",
            "好的");
    }

    private async void OnReplayOnboarding(object? sender, EventArgs e) =>
        await Shell.Current.GoToAsync($"//{AppRoutes.Onboarding}");
}
