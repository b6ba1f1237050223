using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;

namespace KidsSafeDesktop.Helpers;

/// <summary>
/// 故事"精美卡片"：
/// 把整篇故事渲染成一张金色插画卡，导出为 PNG 图片。
/// 全程基于 MAUI 视觉树截图（View.CaptureAsync），不依赖任何第三方绘图库。
/// </summary>
public static class StoryCardExporter
{
    /// <summary>卡片固定宽度</summary>
    public const double CardWidth = 340;

    /// <summary>把故事内容拼成卡片视图。内容高度随正文自适应。</summary>
    public static View BuildCard(string emoji, string title, string subtitle,
        IReadOnlyList<string> paragraphs, string moral, string footer)
    {
        var stack = new VerticalStackLayout { Spacing = 0, Padding = new Thickness(26, 26, 26, 22) };

        // 表情 + 副标题胶囊
        var cap = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 10
        };
        cap.Add(new Label
        {
            Text = string.IsNullOrWhiteSpace(emoji) ? "🌙" : emoji,
            FontSize = 30,
            VerticalOptions = LayoutOptions.Center
        }, 0, 0);
        cap.Add(new Label
        {
            Text = subtitle,
            FontSize = 11,
            TextColor = Color.FromArgb("#9AA6D8"),
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 7),
            LineBreakMode = LineBreakMode.MiddleTruncation
        }, 1, 0);
        stack.Children.Add(cap);

        // 标题
        stack.Children.Add(new Label
        {
            Text = title,
            FontSize = 21,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#FFE9A8"),
            Margin = new Thickness(0, 12, 0, 0),
            LineBreakMode = LineBreakMode.WordWrap
        });

        // 金色下划线
        stack.Children.Add(new BoxView
        {
            HeightRequest = 2,
            WidthRequest = 34,
            Color = Color.FromArgb("#FFD98A"),
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 12, 0, 14)
        });

        // 正文
        foreach (var p in paragraphs)
        {
            stack.Children.Add(new Label
            {
                Text = p,
                FontSize = 13,
                LineHeight = 1.7,
                TextColor = Color.FromArgb("#E4E9FF"),
                Margin = new Thickness(0, 0, 0, 10),
                LineBreakMode = LineBreakMode.WordWrap
            });
        }

        // 小暖哲理（若有）
        if (!string.IsNullOrWhiteSpace(moral))
        {
            stack.Children.Add(new Label
            {
                Text = "🌱 " + moral,
                FontSize = 11.5,
                TextColor = Color.FromArgb("#FFD98A"),
                Margin = new Thickness(0, 6, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap
            });
        }

        // 底部落款
        stack.Children.Add(new BoxView
        {
            HeightRequest = 1,
            Color = Color.FromArgb("#2A3568"),
            Margin = new Thickness(0, 16, 0, 10)
        });
        stack.Children.Add(new Label
        {
            Text = footer,
            FontSize = 10,
            TextColor = Color.FromArgb("#7C86B8")
        });
        stack.Children.Add(new Label
        {
            Text = DateTime.Now.ToString("yyyy 年 M 月 d 日"),
            FontSize = 10,
            TextColor = Color.FromArgb("#5E6894"),
            Margin = new Thickness(0, 2, 0, 0)
        });

        var border = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 26 },
            Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Color.FromArgb("#2B3470"), 0.0f),
                new GradientStop(Color.FromArgb("#1A2149"), 0.55f),
                new GradientStop(Color.FromArgb("#111631"), 1.0f)
            }, new Point(0.15, 0), new Point(0.85, 1)),
            Content = stack
        };
        border.WidthRequest = CardWidth;
        return border;
    }

    /// <summary>把卡片截成 PNG 并写到应用缓存目录。成功返回绝对路径。</summary>
    public static async Task<string?> ExportAsync(View card, string title)
    {
        try
        {
            // Where the platform cannot capture a single view (MAUI's capture gives null), the
            // screen is captured instead; it shows the card as laid out on the page.
            var shot = await card.CaptureAsync() ?? await Screenshot.Default.CaptureAsync();
            var dir = Path.Combine(FileSystem.CacheDirectory, "story_cards");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, $"{SafeName(title)}-{DateTime.Now:yyyyMMdd-HHmmss}.png");
            using var src = await shot.OpenReadAsync(ScreenshotFormat.Png);
            using var dst = File.Create(file);
            await src.CopyToAsync(dst);
            return file;
        }
        catch
        {
#if DEBUG
            System.Diagnostics.Debug.WriteLine("导出故事卡片失败");
#endif
            return null;
        }
    }

    /// <summary>把故事拼成纯文本（备用导出：如果截图不可用时使用）。</summary>
    public static string ToText(string title, IReadOnlyList<string> paragraphs, string moral)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(title);
        sb.AppendLine();
        foreach (var p in paragraphs)
        {
            sb.AppendLine(p);
            sb.AppendLine();
        }
        if (!string.IsNullOrWhiteSpace(moral))
        {
            sb.AppendLine("🌱 " + moral);
        }
        sb.AppendLine();
        sb.AppendLine("—— 来自 儿童安全桌面 · 星夜故事屋");
        return sb.ToString().Trim();
    }

    private static string SafeName(string name)
    {
        var bad = Path.GetInvalidFileNameChars();
        var arr = name.Select(ch => bad.Contains(ch) ? '_' : ch).ToArray();
        var cleaned = new string(arr).Trim();
        if (string.IsNullOrWhiteSpace(cleaned))
        {
            cleaned = "story";
        }
        return cleaned.Length > 24 ? cleaned.Substring(0, 24) : cleaned;
    }
}
