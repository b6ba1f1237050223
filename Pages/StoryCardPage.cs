using KidsSafeDesktop.Helpers;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 故事卡 · 图片卡片页——
/// 「分享」发出去的是一张 **彩色图片卡**（由页面上的卡片导出成图片）。
///
/// 仍然保留「复制文字」一条：把标题、正文和寓意作为纯文本复制到剪贴板。
/// </summary>
public sealed class StoryCardPage : ContentPage
{
    private readonly View _card;
    private readonly string _title;
    private readonly IReadOnlyList<string> _paragraphs;
    private readonly string _moral;
    private readonly Button _shareBtn;
    private readonly Label _status;
    private bool _busy;

    public StoryCardPage(string emoji, string title, string subtitle,
        IReadOnlyList<string> paragraphs, string moral, string footer)
    {
        // The page draws its own back button in the top bar instead of the navigation bar.
        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#0A0E2A");
        _title = title;
        _paragraphs = paragraphs;
        _moral = moral;

        _card = StoryCardExporter.BuildCard(emoji, title, subtitle, paragraphs, moral, footer);

        // 卡片在任何设备上都是一张「竖版名片」——不管平板多宽，卡片顶多 340pt，
        // 上下左右都留出窗口色背景，看起来是「一张图」而不是「整页铺满」。
        try
        {
            var display = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
            // A zero density would divide to infinity, so the default card width is kept instead.
            if (display.Density > 0)
            {
                // Converts pixel width to device-independent units; e.g. a 1080 px screen at
                // density 3 is 360, minus 52 gives 308, so the card is 308 wide.
                var dp = display.Width / display.Density;
                // Clamped to 280..340 so narrow phones keep a readable card and wide tablets still
                // show a portrait card with margins.
                _card.WidthRequest = Math.Min(340, Math.Max(280, dp - 52));
            }
        }
        catch { /* 极少数设备没有显示信息，退回默认宽度 */ }

        // ── 顶栏 ──
        var back = new Button
        {
            Text = "←", FontSize = 18, WidthRequest = 40, HeightRequest = 40, CornerRadius = 20,
            BackgroundColor = Color.FromArgb("#1C244E"), TextColor = Color.FromArgb("#EEF1FF"),
        };
        back.Clicked += async (_, _) => await Navigation.PopAsync();
        var top = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            Padding = new Thickness(14, 12), ColumnSpacing = 10,
        };
        top.Add(back, 0, 0);
        top.Add(new Label
        {
            Text = "故事图片卡", FontSize = 16, FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#FFE9A8"), VerticalOptions = LayoutOptions.Center,
        }, 1, 0);

        // ── 中间卡片 ──
        var scroll = new ScrollView { Padding = new Thickness(16, 4, 16, 10) };
        var stack = new VerticalStackLayout
        {
            Spacing = 12, HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                _card,
                new Label
                {
                    Text = "分享出去的就是这张图", FontSize = 11.5,
                    TextColor = Color.FromArgb("#7C86B8"), HorizontalOptions = LayoutOptions.Center,
                },
            },
        };
        scroll.Content = stack;

        // ── 底部按钮 ──
        _shareBtn = new Button
        {
            Text = "📤 分享图片", FontSize = 15, FontAttributes = FontAttributes.Bold,
            HeightRequest = 48, CornerRadius = 16,
            BackgroundColor = Color.FromArgb("#FFD60A"), TextColor = Color.FromArgb("#2A2200"),
        };
        _shareBtn.Clicked += OnShare;

        var copyBtn = new Button
        {
            Text = "📋 复制文字", FontSize = 15, HeightRequest = 48, CornerRadius = 16,
            BackgroundColor = Color.FromArgb("#1C244E"), TextColor = Color.FromArgb("#EEF1FF"),
        };
        copyBtn.Clicked += OnCopy;

        _status = new Label
        {
            Text = "", FontSize = 11.5, TextColor = Color.FromArgb("#8C95C4"), HorizontalOptions = LayoutOptions.Center,
        };

        var row = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10,
        };
        row.Add(_shareBtn, 0, 0);
        row.Add(copyBtn, 1, 0);

        var bottom = new VerticalStackLayout
        {
            Spacing = 8, Padding = new Thickness(16, 6, 16, 16),
            Children = { row, _status },
        };

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };
        root.Add(top, 0, 0);
        root.Add(scroll, 0, 1);
        root.Add(bottom, 0, 2);

        Content = root;
    }

    /// <summary>
    /// async void because it is an event handler; every exception is caught here, since none could
    /// reach a caller.
    /// </summary>
    private async void OnShare(object? sender, EventArgs e)
    {
        // A second click while an export or share is running is dropped, so only one image is
        // generated and shared at a time.
        if (_busy) return;
        _busy = true;
        _shareBtn.IsEnabled = false;
        _shareBtn.Text = "正在生成…";
        _status.Text = "";

        try
        {
            // Exports the card as it is laid out on the page, so the shared image matches what the
            // user sees.
            var png = await StoryCardExporter.ExportAsync(_card, _title);
            // A null result means no image could be made on this device; the text copy is offered
            // as the fallback.
            if (png is null)
            {
                _status.Text = "这台设备暂时没法生成图片，可以用「复制文字」发出去。";
                return;
            }
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = _title,
                File = new ShareFile(png),
            });
            // Reached only after the share request returns without throwing.
            _status.Text = "发出去啦 🌙";
        }
        catch (Exception)
        {
            _status.Text = "分享没有完成，可以再试一次。";
        }
        finally
        {
            _busy = false;
            _shareBtn.IsEnabled = true;
            _shareBtn.Text = "📤 分享图片";
        }
    }

    /// <summary>
    /// Not guarded by the busy flag, so copying works while a share is running.
    /// </summary>
    private async void OnCopy(object? sender, EventArgs e)
    {
        try
        {
            // The copied text holds only title, paragraphs and moral; emoji, subtitle and footer
            // are left out.
            await Clipboard.Default.SetTextAsync(StoryCardExporter.ToText(_title, _paragraphs, _moral));
            _status.Text = "文字已复制，粘到聊天框里就行 📋";
        }
        catch (Exception)
        {
            _status.Text = "复制失败，可以手动选中正文。";
        }
    }
}
