using System;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class DiagnosticsPage : ContentPage
{
    public DiagnosticsPage()
    {
        InitializeComponent();
        // 推送申请只保留后台自动补偿：这里的手动按钮只会让用户搞不清楚那些
        // "请求中：xxx token" 到底在干嘛（比如荣耀温控提示）。
        RetryPushButton.IsVisible = false;
    }

    private async void OnRetryPush(object sender, EventArgs e)
    {
        await System.Threading.Tasks.Task.CompletedTask;
    }

    DateTime _lastRetry = DateTime.MinValue;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Refresh();
    }

    private void Refresh()
    {
        try
        {
            PathLabel.Text = DiagLog.Dir;
            PathHintLabel.Text = DiagLog.IsExternal
                ? "路径形如 Android/data/<包名>/files/logs（卸载应用时自动清除）"
                : "当前写在应用内部私有目录，手机文件管理器看不到 —— 请用本页「复制全部」导出。";
            PathHintLabel.IsVisible = true;

            PushLabel.Text = "仅安卓端接入荣耀推送；Windows 端不适用。";
            SignLabel.Text = "仅安卓端需要指纹登记。";

            // 实时通道状态 —— 这条才是判断"家长操作后平板几秒响应"的依据。
            try
            {
                var sync = ServiceProvider.Get<ILiveSyncService>();
                var settings = ServiceProvider.Get<ISettingsService>();
                LiveLabel.Text =
                    $"状态：{sync.Status}\n" +
                    $"循环运行：{(sync.IsRunning ? "是" : "否")}\n" +
                    $"服务器：{(string.IsNullOrWhiteSpace(settings.Current.ServerUrl) ? "(未填写)" : settings.Current.ServerUrl)} · 启用={(settings.Current.ServerEnabled ? "是" : "否")} · 已登录={(string.IsNullOrWhiteSpace(settings.Current.ServerToken) ? "否" : "是")}\n" +
                    $"说明：家长在服务器上改完配置，这里会在 1 秒内变成「已更新 N 次」。";
            }
            catch (Exception lex) { LiveLabel.Text = "读取失败：" + lex.Message; }

            // Caps keep the label bounded: at most the last 64 KB of nav.log plus 16 KB of
            // crash.log are shown and copied.
            var tail = DiagLog.ReadTail("nav.log", 64 * 1024);
            var tail2 = DiagLog.ReadTail("crash.log", 16 * 1024);
            string clip = "";
            // An empty nav.log still leaves a placeholder in clip, so the "(暂无日志)" fallback below
            // only shows if that text changes.
            if (string.IsNullOrWhiteSpace(tail)) clip += "(nav.log 还没有内容)\n\n";
            else clip = $"{clip}{tail}\n";
            // The crash section is added only when crash.log has content, so a clean run copies no
            // empty header.
            if (!string.IsNullOrWhiteSpace(tail2)) clip += "\n======== crash.log ========\n" + tail2;
            LogLabel.Text = string.IsNullOrWhiteSpace(clip) ? "(暂无日志)" : clip;

            StatusLabel.Text = $"nav.log {DiagLog.SizeOf("nav.log") / 1024.0:0.#} KB";
        }
        catch (Exception ex)
        {
            // The full exception, stack trace included, goes into the log area so it is copied
            // along with everything else.
            LogLabel.Text = "读取失败：" + ex;
            StatusLabel.Text = "";
        }
    }

    private void OnRefresh(object sender, EventArgs e) => Refresh();

    private async void OnCopy(object sender, EventArgs e)
    {
        try
        {
            // Copy reuses the label texts, so it exports whatever the last refresh displayed
            // rather than re-reading the files.
            var text = "【日志目录】\n" + DiagLog.Dir +
                       "\n\n【推送】\n" + PushLabel.Text +
                       "\n\n【包名/签名】\n" + SignLabel.Text +
                       "\n\n【日志】\n" + LogLabel.Text;
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(text);
            StatusLabel.Text = "已复制，粘贴给开发者即可";
        }
        catch (Exception ex)
        {
            StatusLabel.Text = "复制失败：" + ex.Message;
        }
    }

    private async void OnBack(object sender, EventArgs e)
    {
        // Errors from popping the page are swallowed so the back button can never crash the app.
        try { await Navigation.PopAsync(); } catch { }
    }
}
