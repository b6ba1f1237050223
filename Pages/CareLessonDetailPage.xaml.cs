using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 单课详情 + 朗读，"看完"收尾时记 care_lesson +2 分。
/// </summary>
public partial class CareLessonDetailPage : ContentPage
{
    private readonly CareLesson _lesson;
    private CancellationTokenSource? _cts;
    private bool _finished;

    public CareLessonDetailPage(CareLesson lesson)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _lesson = lesson;

        HeaderLabel.Text  = lesson.Title;
        AudienceLabel.Text = lesson.AudienceText;
        EmojiLabel.Text   = lesson.Emoji;
        TitleText.Text    = lesson.Title;
        SubtitleText.Text = lesson.Subtitle;
        KeyLineText.Text  = "“" + lesson.KeyLine + "”";

        BuildSections();
    }

    private void BuildSections()
    {
        SectionHost.Children.Clear();
        // Section numbers shown to the child start at 1.
        int idx = 1;
        foreach (var (title, content) in _lesson.Sections)
        {
            var frame = new Frame
            {
                Padding = new Thickness(14, 12),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Colors.White,
                BorderColor = Color.FromArgb("#E8F3E9")
            };
            var stack = new VerticalStackLayout { Spacing = 6 };
            stack.Add(new Label
            {
                Text = $"{idx}. {title}",
                FontSize = 15.5,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#2E5C3A")
            });
            stack.Add(new Label
            {
                Text = content,
                FontSize = 14,
                TextColor = Color.FromArgb("#41524A"),
                LineHeight = 1.6
            });
            frame.Content = stack;
            SectionHost.Children.Add(frame);
            idx++;
        }
    }

    private string FullText()
    {
        var parts = new List<string> { _lesson.Title, _lesson.Subtitle };
        // Each section is read as its title, a Chinese full stop, then its content, e.g. "安全。内容",
        // so the reader pauses between them.
        parts.AddRange(_lesson.Sections.Select(s => s.Label + "。" + s.Text));
        parts.Add(_lesson.KeyLine);
        return string.Join("\n", parts);
    }

    private async void OnSpeak(object? sender, EventArgs e)
    {
        // Stops any earlier reading first, so at most one token source exists and a second tap
        // never reads over the first.
        StopSpeak();
        _cts = new CancellationTokenSource();
        SpeakBtn.IsEnabled = false;
        StopBtn.IsEnabled = true;
        try
        {
            // Cancelling this token, from Stop, Back, Finish or leaving the page, ends the await
            // with OperationCanceledException, which is swallowed so that only the button reset in
            // finally follows.
            await Tts.SpeakAsync(FullText(), "zh", _cts.Token, 1f);
        }
        catch (OperationCanceledException) { }
        catch (System.Exception) { }
        finally
        {
            // This also runs after StopSpeak has already reset the buttons; both leave the same
            // state, so the order does not matter.
            SpeakBtn.IsEnabled = true;
            StopBtn.IsEnabled = false;
        }
    }

    private void OnStop(object? sender, EventArgs e) => StopSpeak();

    private void StopSpeak()
    {
        // Cancel is wrapped because the source may already be disposed or its callbacks may throw;
        // the field is still cleared either way.
        try { _cts?.Cancel(); } catch { }
        _cts?.Dispose();
        _cts = null;
        SpeakBtn.IsEnabled = true;
        StopBtn.IsEnabled = false;
    }

    private async void OnFinish(object? sender, EventArgs e)
    {
        // The flag is set before the await, so a second tap during the encouragement dialog cannot
        // record the +2 care_lesson points again.
        if (_finished) return;
        _finished = true;
        StopSpeak();
        await LearnCheckIn.ShowEncourageAsync(this, "心理小课堂", _lesson.Emoji,
            "care_lesson", 2, "看完了「" + _lesson.Title + "」");
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        StopSpeak();
        await Navigation.PopAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        StopSpeak();
    }
}
