using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace KidsSafeDesktop.Pages
{
    /// <summary>
    /// 编故事的大模型设置。
    ///
    /// - 默认关闭：关闭时完全离线，故事由内置模板生成。
    /// - 打开：孩子说的一句话会发给你填的地址，再把故事返回来。
    /// API Key 只写本机安全存储。
    /// </summary>
    public sealed class StoryLoomAiPage : ContentPage
    {
        private readonly Switch _enabled;
        private readonly Entry _base, _model, _key;
        private readonly Label _tip;
        private readonly Button _test;

        public StoryLoomAiPage()
        {
            Title = "大模型故事引擎";
            Padding = 0;

            var gradient = new GradientStopCollection
            {
                new GradientStop(Color.FromArgb("#2A2F6E"), 0.0f),
                new GradientStop(Color.FromArgb("#141A3F"), 0.45f),
                new GradientStop(Color.FromArgb("#0A0E2A"), 1.0f)
            };
            Background = new LinearGradientBrush(gradient, new Point(0.75, 0.0), new Point(0.25, 1.0));

            _enabled = new Switch
            {
                OnColor = Color.FromArgb("#FFD60A"),
                ThumbColor = Color.FromArgb("#FFE9A8")
            };

            // Placeholders only suggest a format; an untouched field has empty Text and is saved
            // as "".
            _base = Input("https://api.modelarts-maas.com/v2");
            _model = Input("deepseek-v4.1-flash");
            _key = Input("在这里粘贴 API Key");
            // Masks the key on screen; the value itself is still handed to SaveAsync in plain
            // text.
            _key.IsPassword = true;

            _tip = new Label
            {
                Text = "",
                FontSize = 11.5,
                TextColor = Color.FromArgb("#8C95C4"),
                LineBreakMode = LineBreakMode.WordWrap
            };

            _test = new Button
            {
                Text = "🔌 测试连接",
                FontSize = 13,
                CornerRadius = 14,
                HeightRequest = 42,
                BackgroundColor = Color.FromArgb("#2A3568"),
                TextColor = Color.FromArgb("#FFE9A8")
            };
            _test.Clicked += OnTest;

            var save = new Button
            {
                Text = "💾 保存",
                FontSize = 13,
                CornerRadius = 14,
                HeightRequest = 42,
                BackgroundColor = Color.FromArgb("#FFD60A"),
                TextColor = Color.FromArgb("#2A2200")
            };
            save.Clicked += OnSave;

            var close = new Button
            {
                Text = "关闭",
                FontSize = 13,
                CornerRadius = 14,
                HeightRequest = 42,
                BackgroundColor = Colors.Transparent,
                BorderColor = Color.FromArgb("#3A4680"),
                BorderWidth = 1,
                TextColor = Color.FromArgb("#8C95C4")
            };
            // This page is closed with PopModalAsync, so it has to be opened as a modal page.
            close.Clicked += async (_, _) => await Navigation.PopModalAsync();

            var row = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 10,
                Margin = new Thickness(0, 6, 0, 0)
            };
            row.Add(_test, 0, 0);
            row.Add(save, 1, 0);

            var stack = new VerticalStackLayout
            {
                Padding = new Thickness(18, 8, 18, 28),
                Spacing = 12
            };

            stack.Children.Add(new Label
            {
                Text = "🤖 大模型故事引擎",
                FontSize = 19,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#FFE9A8")
            });
            stack.Children.Add(new Label
            {
                Text = "默认关闭。关闭时故事由内置模板完成，完全离线；开启后孩子说的一句话会发送到下面这台服务器。",
                FontSize = 12,
                TextColor = Color.FromArgb("#AAB2D8"),
                LineBreakMode = LineBreakMode.WordWrap
            });

            stack.Children.Add(RowLabel("启用 AI 生成"));
            var enabledRow = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                Padding = new Thickness(12, 4)
            };
            enabledRow.Add(new Label
            {
                Text = "打开后优先用大模型写，失败自动回退模板",
                FontSize = 11.5,
                TextColor = Color.FromArgb("#8C95C4"),
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);
            enabledRow.Add(_enabled, 1, 0);
            stack.Children.Add(enabledRow);

            stack.Children.Add(RowLabel("API 地址"));
            stack.Children.Add(_base);
            stack.Children.Add(RowLabel("模型名称"));
            stack.Children.Add(_model);
            stack.Children.Add(RowLabel("API Key"));
            stack.Children.Add(_key);

            stack.Children.Add(new Label
            {
                Text = "Key 存在本机的安全存储里（Android Keystore / Windows 数据保护），不会同步到任何地方。",
                FontSize = 10.5,
                TextColor = Color.FromArgb("#6E79A8"),
                LineBreakMode = LineBreakMode.WordWrap
            });

            stack.Children.Add(row);
            stack.Children.Add(_tip);
            stack.Children.Add(close);

            Content = new ScrollView { Content = stack, VerticalScrollBarVisibility = ScrollBarVisibility.Never };
        }

        /// <summary>
        /// Fields are refilled from StoryLoomAi on every appearance, so edits left unsaved are
        /// replaced by the stored values when the page shows again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _enabled.IsToggled = StoryLoomAi.Enabled;
            _base.Text = StoryLoomAi.BaseUrl;
            _model.Text = StoryLoomAi.Model;
            // The key comes from secure storage and that read can throw; any failure is swallowed
            // and the field keeps whatever text it already had.
            try { _key.Text = await StoryLoomAi.GetKeyAsync(); } catch { }
        }

        private static Label RowLabel(string text) => new Label
        {
            Text = text,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#C9D2F5"),
            Margin = new Thickness(0, 4, 0, 0)
        };

        private static Entry Input(string placeholder) => new Entry
        {
            FontSize = 13,
            TextColor = Color.FromArgb("#EEF1FF"),
            PlaceholderColor = Color.FromArgb("#6E79A8"),
            BackgroundColor = Color.FromArgb("#1C244E"),
            Placeholder = placeholder
        };

        /// <summary>
        /// Test saves the current form first, so TestAsync checks exactly what is typed, and a test
        /// always persists those values, even a failing one.
        /// </summary>
        private async void OnTest(object? sender, EventArgs e)
        {
            _tip.TextColor = Color.FromArgb("#8C95C4");
            _tip.Text = "正在连接…";
            // Disabled during the request so repeated taps cannot start overlapping save-and-test
            // runs; finally re-enables it on success or error.
            _test.IsEnabled = false;
            try
            {
                // Null entry text is passed as "", so an empty field is saved as an empty value,
                // not skipped.
                await StoryLoomAi.SaveAsync(_enabled.IsToggled, _base.Text ?? "", _model.Text ?? "", _key.Text ?? "");
                var (ok, msg) = await StoryLoomAi.TestAsync();
                _tip.TextColor = ok ? Color.FromArgb("#34C759") : Color.FromArgb("#FF6B6B");
                _tip.Text = msg;
            }
            catch (Exception ex)
            {
                _tip.TextColor = Color.FromArgb("#FF6B6B");
                // Exceptions from saving or testing are shown in the tip line; ok=false from
                // TestAsync is shown with its own message in red.
                _tip.Text = "连接失败 ❌ " + ex.Message;
            }
            finally
            {
                _test.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unlike OnTest there is no try/catch here, so a failure in SaveAsync escapes this async
        /// void handler and the success tip is not shown.
        /// </summary>
        private async void OnSave(object? sender, EventArgs e)
        {
            await StoryLoomAi.SaveAsync(_enabled.IsToggled, _base.Text ?? "", _model.Text ?? "", _key.Text ?? "");
            _tip.TextColor = Color.FromArgb("#34C759");
            // The message follows the switch state at save time: on means the model is tried
            // first, off means built-in templates only.
            _tip.Text = _enabled.IsToggled ? "已保存 ✅ 下次生成会优先用大模型" : "已保存 ✅ 继续使用内置模板";
        }
    }
}
