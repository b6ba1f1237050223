using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace KidsSafeDesktop.Pages
{
    /// <summary>收藏的一个故事：完整文字 + 朗读。
    /// 读的时候会逐段高亮。</summary>
    public sealed class StoryLoomViewPage : ContentPage
    {
        private readonly LoomSavedStory _story;
        private readonly List<Label> _paras = new();
        private readonly Button _readBtn;
        private CancellationTokenSource? _cts;
        private bool _speaking;

        public StoryLoomViewPage(LoomSavedStory story)
        {
            _story = story;
            Title = story.Title;
            Padding = 0;
            NavigationPage.SetHasNavigationBar(this, false);

            var gradient = new GradientStopCollection
            {
                new GradientStop(Color.FromArgb("#2A2F6E"), 0.0f),
                new GradientStop(Color.FromArgb("#141A3F"), 0.45f),
                new GradientStop(Color.FromArgb("#0A0E2A"), 1.0f)
            };
            Background = new LinearGradientBrush(gradient, new Point(0.75, 0.0), new Point(0.25, 1.0));

            var back = new Button
            {
                Text = "← 返回",
                FontSize = 15,
                TextColor = Color.FromArgb("#EEF1FF"),
                BackgroundColor = Colors.Transparent,
                BorderWidth = 0
            };
            back.Clicked += async (_, _) => await Navigation.PopAsync();

            var top = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
                Padding = new Thickness(10, 10, 16, 0)
            };
            top.Add(back, 0, 0);
            top.Add(new Label
            {
                Text = "📚 故事库",
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#FFE9A8"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }, 1, 0);

            var stack = new VerticalStackLayout
            {
                Padding = new Thickness(18, 6, 18, 30),
                Spacing = 12
            };
            stack.Children.Add(new Label
            {
                Text = $"🌛 {story.Title}",
                FontSize = 21,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#FFE9A8"),
                LineBreakMode = LineBreakMode.WordWrap
            });
            stack.Children.Add(new Label
            {
                Text = $"{story.Mood} · 收藏于 {story.TimeText}",
                FontSize = 11.5,
                TextColor = Color.FromArgb("#8AB4FF")
            });

            // Splitting on '\n' with empty entries removed makes each non-empty line one paragraph
            // label; a "\r" left by CRLF text is removed by the Trim below, so whitespace-only
            // lines still produce an empty label.
            foreach (var raw in story.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var line = new Label
                {
                    Text = raw.Trim(),
                    FontSize = 15,
                    LineHeight = 1.6,
                    TextColor = Color.FromArgb("#DCE3FF")
                };
                _paras.Add(line);
                stack.Children.Add(line);
            }

            _readBtn = new Button
            {
                Text = "🔊 读一读",
                FontSize = 13.5,
                CornerRadius = 14,
                HeightRequest = 42,
                BackgroundColor = Color.FromArgb("#2A3568"),
                TextColor = Color.FromArgb("#FFE9A8")
            };
            _readBtn.Clicked += OnRead;

            var deleteBtn = new Button
            {
                Text = "🗑 删除",
                FontSize = 13.5,
                CornerRadius = 14,
                HeightRequest = 42,
                BackgroundColor = Colors.Transparent,
                BorderColor = Color.FromArgb("#3A4680"),
                BorderWidth = 1,
                TextColor = Color.FromArgb("#8C95C4")
            };
            deleteBtn.Clicked += OnDelete;

            var actions = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                ColumnSpacing = 10,
                Margin = new Thickness(0, 8, 0, 0)
            };
            actions.Add(_readBtn, 0, 0);
            actions.Add(deleteBtn, 1, 0);
            stack.Children.Add(actions);

            stack.Children.Add(new Label
            {
                Text = "🌙 晚安，明天见。",
                FontSize = 13,
                TextColor = Color.FromArgb("#FFD60A"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 0)
            });

            var scroll = new ScrollView
            {
                Content = stack,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };

            var root = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
            };
            root.Add(top, 0, 0);
            root.Add(scroll, 0, 1);
            Content = root;
        }

        /// <summary>
        /// Leaving the page cancels speech so reading does not go on behind another screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            StopTts();
        }

        /// <summary>
        /// A second tap while reading acts as stop: it cancels the token, and the running loop then
        /// leaves through finally.
        /// </summary>
        private async void OnRead(object? sender, EventArgs e)
        {
            if (_speaking)
            {
                StopTts();
                return;
            }
            _speaking = true;
            _readBtn.Text = "⏹ 停下";
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            try
            {
                // Paragraph texts are copied once before speaking; empty labels are dropped here,
                // so index i counts only non-empty paragraphs and can point Highlight at the wrong
                // label when an empty one sits earlier.
                var paras = _paras.Select(p => p.Text ?? "").Where(t => t.Length > 0).ToList();
                for (var i = 0; i < paras.Count; i++)
                {
                    // Checked before each paragraph so a stop lands between paragraphs even if
                    // SpeakAsync returns normally after the token fires.
                    if (ct.IsCancellationRequested) break;
                    Highlight(i);
                    // Pitch is read from VoiceStyles.Current on every paragraph, so a style change
                    // during reading takes effect from the next paragraph.
                    await Tts.SpeakAsync(paras[i], "zh", ct, VoiceStyles.Current.Pitch);
                }
            }
            catch (Exception) { }
            finally
            {
                // Runs on both normal end and cancellation; StopTts resets the button and flag so
                // the next tap starts a fresh read instead of stopping.
                Highlight(-1);
                StopTts();
            }
        }

        /// <summary>
        /// An index of -1 (or any index outside the list) turns every paragraph back to normal
        /// colour and weight.
        /// </summary>
        private void Highlight(int index)
        {
            for (var i = 0; i < _paras.Count; i++)
            {
                var on = i == index;
                _paras[i].TextColor = on ? Color.FromArgb("#FFE9A8") : Color.FromArgb("#DCE3FF");
                _paras[i].FontAttributes = on ? FontAttributes.Bold : FontAttributes.None;
            }
        }

        /// <summary>
        /// May run twice for one read, once from the stop tap and again from the loop's finally;
        /// the null checks and the cleared field make the second call a no-op apart from the UI
        /// reset.
        /// </summary>
        private void StopTts()
        {
            try { _cts?.Cancel(); } catch { }
            _cts?.Dispose();
            _cts = null;
            _speaking = false;
            if (_readBtn != null) _readBtn.Text = "🔊 读一读";
            Highlight(-1);
        }

        private async void OnDelete(object? sender, EventArgs e)
        {
            // Returns true only when the user presses the delete button; "再想想" cancels.
            var sure = await DisplayAlert("删除这个故事", "删掉之后就找不回来了，确定吗？", "删除", "再想想");
            if (!sure) return;
            // Speech is stopped before the story is removed and the page popped, so nothing keeps
            // reading a deleted story.
            StopTts();
            StoryLoomStore.RemoveStory(_story);
            await Navigation.PopAsync();
        }
    }
}
