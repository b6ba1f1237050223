using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using KidsSafeDesktop.ViewModels;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ParentDashboardPage : ContentPage
{
    private readonly ParentDashboardViewModel _vm;

    public ParentDashboardPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        _vm = new ParentDashboardViewModel();
        BindingContext = _vm;
        // Return to child desktop once a save has gone through.
        _vm.Saved += async (_, _) => await Navigation.PopToRootAsync();
    }

    // ---------------- Brand / system ----------------

    private void OnSetDefaultHome(object sender, EventArgs e)
    {
        // «设为默认桌面» is Android-only (HOME intent) — show a platform notice.
        DisplayAlert("仅安卓支持", "把本应用设为默认桌面只在安卓设备上有效。", "好的");
    }

    private void OnRequestOverlay(object sender, EventArgs e)
    {
        // The overlay permission is Android-only — say so.
        DisplayAlert("仅安卓支持", "该权限只在安卓设备上有效。", "好的");
    }

    private async void OnReplayOnboarding(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new OnboardingPage());
    }

    private async void OnOpenDiagnostics(object sender, EventArgs e)
    {
        try { await Navigation.PushAsync(new DiagnosticsPage()); }
        catch (Exception ex) { Helpers.NavFx.Log(ex); }
    }

    private void OnIgnoreBattery(object sender, EventArgs e)
    {
        // Battery-optimisation whitelist is Android-only — say so.
        DisplayAlert("仅安卓支持", "电池优化白名单只在安卓设备上有效。", "好的");
    }

    private void OnKioskLockToggled(object sender, ToggledEventArgs e)
    {
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Attach here and Detach in OnDisappearing are paired, so each appearance of the page gets
        // exactly one Detach when it leaves.
        _vm.Attach();
        RefreshPrivacyState();

        // Load catalog of installed/built-in apps
        CatalogLoading.IsVisible = true;
        CatalogLoading.IsRunning = true;
        // The spinner is shown for the length of the catalog load; if LoadCatalogAsync throws, the
        // two lines after it are skipped and the spinner stays visible.
        await _vm.LoadCatalogAsync();
        CatalogLoading.IsRunning = false;
        CatalogLoading.IsVisible = false;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _vm.Detach();
    }

    private void OnLimitChanged(object sender, ValueChangedEventArgs e)
    {
        // The label reads the view model's value, not e.NewValue, so it assumes the binding has
        // already updated DailyLimitMinutes when this handler runs.
        LimitLabel.Text = $"{_vm.DailyLimitMinutes} 分钟";
    }

    private void OnAppChecked(object sender, CheckedChangedEventArgs e)
    {
        // Only checkboxes bound to a CatalogEntry toggle an app; other senders are ignored.
        if (sender is CheckBox cb && cb.BindingContext is CatalogEntry entry)
        {
            _vm.ToggleApp(entry);
        }
    }

    private void OnAddSite(object sender, EventArgs e)
    {
        _vm.AddSite();
    }

    private void OnClearLeaderboard(object sender, EventArgs e)
    {
        _vm.ClearLeaderboard();
    }

    private void OnRemoveSite(object sender, EventArgs e)
    {
        // The domain comes from CommandParameter; a button without a string parameter does
        // nothing.
        if (sender is Button b && b.CommandParameter is string domain)
        {
            _vm.RemoveSite(domain);
        }
    }

    private async void OnSave(object sender, EventArgs e)
    {
        // Save completes before navigating (Saved), so the child desktop at the root comes back
        // with the saved settings; a refused save (a PIN under 4 digits) stays here with its message.
        await _vm.SaveAsync();
    }

    private async void OnBackHome(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private async void OnExit(object sender, EventArgs e)
    {
        bool ok = await DisplayAlert("退出儿童模式",
            "确定要退出吗？退出后儿童桌面将关闭。", "确定", "取消");
        if (ok)
        {
            await ServiceProvider.Get<KidsSafeDesktop.Services.IKioskService>().ExitAppAsync();
        }
    }

    private async void OnAccount(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new AccountPage());
    }

    /// <summary>Update the «已于 X 同意» label to reflect the current state.</summary>
    private void RefreshPrivacyState()
    {
        // Any exception while reading consent state leaves the label empty instead of crashing the
        // page.
        try
        {
            PrivacyStateLabel.Text = PrivacyConsent.HasAgreed
                ? $"当前政策版本 v1.0，已于 {PrivacyConsent.AgreedAt?.ToString("yyyy-MM-dd HH:mm") ?? "—"} 同意"
                : "尚未同意当前版本的隐私政策，下次启动会重新询问";
        }
        catch { PrivacyStateLabel.Text = string.Empty; }
    }

    private async void OnOpenPrivacyPolicy(object sender, EventArgs e)
        => await Navigation.PushAsync(new PrivacyPolicyPage());

    private async void OnOpenSdkList(object sender, EventArgs e)
        => await Navigation.PushAsync(new ThirdPartySdkPage());

    /// <summary>
    /// 家长主动撤回隐私同意（PIPL 第 15 条）。撤回后下次启动会再次询问，
    /// 同意落盘前不读设置、不连服务器、不申请 push token。
    /// </summary>
    private async void OnRevokePrivacy(object sender, EventArgs e)
    {
        // Revoking when nothing is agreed only shows a notice; Revoke, the log entry and the sync
        // stop run only after a confirmed revoke.
        if (!PrivacyConsent.HasAgreed)
        {
            await DisplayAlert("提示", "当前尚未同意隐私政策，无需撤回。", "好的");
            return;
        }

        bool ok = await DisplayAlert("撤回隐私授权",
            "撤回后：\n" +
            "• 下次启动会重新询问是否同意\n" +
            "• 在重新同意之前，应用不读取本地设置、不连服务器、不申请推送 token\n\n" +
            "已保存在本机的数据不会自动删除，需要的话可在同一页面手动清除应用数据。",
            "确认撤回", "取消");
        if (!ok) return;

        // Revoke first, then refresh the label, so the label reads the new state and shows the
        // not-yet-agreed text.
        PrivacyConsent.Revoke();
        Helpers.DiagLog.Append("nav.log", "[隐私] 家长已撤回隐私授权");
        RefreshPrivacyState();

        // 立即停止后台同步线程——撤回后不再耗电、不再连服务器。
        try { ServiceProvider.Get<ILiveSyncService>()?.Stop(); } catch { }

        // The confirmation is shown only after the sync service has been asked to stop; a failure
        // in Stop is swallowed so the parent still sees it.
        await DisplayAlert("已撤回", "隐私授权已撤回，下次启动会重新征得同意。", "好的");
    }

    private async void OnServerLogin(object sender, EventArgs e)
    {
        // A blank or whitespace-only URL stops here before any login attempt.
        if (string.IsNullOrWhiteSpace(_vm.ServerUrl))
        {
            await DisplayAlert("提示", "请先填写服务器地址", "好的");
            return;
        }
        await _vm.LoginServerAsync();
        // Settings are saved through the settings service after login, and likewise after sync, so
        // the result is stored whether or not the page is later saved.
        await _settingsSave();
    }

    private async void OnServerSync(object sender, EventArgs e)
    {
        // Sync is refused unless the server is enabled; login has no such check, so it can run
        // before the server is enabled.
        if (!_vm.ServerEnabled)
        {
            await DisplayAlert("提示", "请先启用家长端服务器", "好的");
            return;
        }
        await _vm.SyncServerAsync();
        await _settingsSave();
    }

    private async Task _settingsSave()
    {
        await ServiceProvider.Get<ISettingsService>().SaveAsync();
    }
}
