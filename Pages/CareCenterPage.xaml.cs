using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class CareCenterPage : ContentPage
{
    private string _warm = string.Empty;

    public CareCenterPage()
    {
        InitializeComponent();
        // The page draws its own header with a back button, so the navigation bar is hidden.
        NavigationPage.SetHasNavigationBar(this, false);
        // Mood cells and help channels come from static catalogs and are built once. Only the
        // data-driven parts are rebuilt in Refresh.
        BuildMoodGrid();
        BuildChannels();
        PickWarmWord();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Data can change on child pages (letters, moods), so the page refreshes every time it
        // reappears, not just once.
        Refresh();
    }

    // ───────────── 心情 ─────────────

    private void BuildMoodGrid()
    {
        MoodGrid.Children.Clear();
        for (int i = 0; i < CareCatalog.Moods.Length; i++)
        {
            var mood = CareCatalog.Moods[i];
            var cell = new Frame
            {
                Padding = new Thickness(4, 8, 4, 8),
                CornerRadius = 14,
                HasShadow = false,
                BackgroundColor = Color.FromArgb("#FFF7FA"),
                BorderColor = Colors.Transparent,
                BindingContext = mood,
                Content = new VerticalStackLayout
                {
                    Spacing = 2,
                    Children =
                    {
                        new Label { Text = mood.Emoji, FontSize = 26, HorizontalOptions = LayoutOptions.Center },
                        new Label { Text = mood.Label, FontSize = 11.5, TextColor = Color.FromArgb("#7A4A5C"), HorizontalOptions = LayoutOptions.Center },
                    }
                }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnMoodTapped;
            cell.GestureRecognizers.Add(tap);
            // Lays moods out four per row: mood 5 (i=5) lands in column 1, row 1. The XAML grid
            // declares only two rows, so more than eight moods would be placed outside the
            // declared rows.
            Grid.SetColumn(cell, i % 4);
            Grid.SetRow(cell, i / 4);
            MoodGrid.Children.Add(cell);
        }
    }

    /// <summary>
    /// Runs whenever a mood cell is tapped. The cell carries its MoodKind as BindingContext, so
    /// anything else in the grid that raises this handler returns early. It asks for a note only on
    /// the first save of the day. Later taps keep the existing note and replace only the mood.
    /// </summary>
    private async void OnMoodTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not Frame frame || frame.BindingContext is not MoodKind mood) return;

        // 今天已经记过就直接改心情，不再问一遍
        var existing = CareJournal.TodayEntry();
        string note = existing?.Note ?? string.Empty;
        if (existing == null)
        {
            // 补一句话是可选的，想直接走就点取消
            var asked = await DisplayPromptAsync(mood.Emoji + " 今天" + mood.Label, "想多说一句吗？不写也可以。",
                "写一句", "不用了", "比如：今天自己煮了面", 40);
            // A null prompt result (cancel) or whitespace leaves the note empty. Otherwise the
            // note is trimmed. The prompt caps input at 40 characters.
            if (!string.IsNullOrWhiteSpace(asked)) note = asked!.Trim();
        }

        // fresh tells a first save of the day apart from a change, and award is shown only when
        // fresh. So stars are reported once per day, not on every re-tap.
        var (fresh, award) = CareJournal.SaveMood(mood.Id, note);

        MoodSavedLabel.IsVisible = true;
        MoodSavedLabel.Text = fresh ? $"已记下：{mood.Label}　+{award.Stars} ⭐（今天共 {award.Today} 颗）"
                                    : "已改成：" + mood.Label;

        // A sound failure must not stop the save feedback or the refresh below, so any exception
        // is swallowed.
        try { ServiceProvider.Get<ISoundService>().PlayCorrect(); } catch { }
        // Refresh runs after the save so the streak, greeting and seven-day strip reflect the mood
        // just written.
        Refresh();
    }

    private void Refresh()
    {
        StarPill.Text = $"⭐ {StarCenter.Total}";
        StreakLabel.Text = $"🔥 {CareJournal.Streak()} 天";

        var today = CareJournal.TodayEntry();
        if (today != null)
        {
            GreetLabel.Text = "今天：" + today.Mood.Emoji + " " + today.Mood.Label;
            MoodHintLabel.Text = string.IsNullOrWhiteSpace(today.Note) ? "想换一个心情，随时点就行" : "“" + today.Note + "”";
        }
        else
        {
            GreetLabel.Text = "今天心情怎么样？";
            MoodHintLabel.Text = "点一个最像你的表情";
        }

        BuildRecentBar();

        var letters = CareJournal.Letters();
        LettersCountLabel.Text = letters.Count > 0 ? $"已经写了 {letters.Count} 句，可以读给你听"
                                                   : "写下来，也可以读给你听";
    }

    private void BuildRecentBar()
    {
        RecentBar.Children.Clear();
        // Each pair is a day and its entry, null when nothing was logged that day. Null days draw
        // a grey dot.
        var recent = CareJournal.Recent(7);
        foreach (var (day, entry) in recent)
        {
            var col = new VerticalStackLayout { Spacing = 2, HorizontalOptions = LayoutOptions.Center };
            col.Add(new Frame
            {
                WidthRequest = 34, HeightRequest = 34, CornerRadius = 17, Padding = 0, HasShadow = false,
                BackgroundColor = entry == null ? Color.FromArgb("#F1EFF3") : entry.Mood.Color,
                Content = new Label
                {
                    Text = entry?.Mood.Emoji ?? "·", FontSize = 17,
                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
                    TextColor = entry == null ? Color.FromArgb("#C9C3CE") : Colors.White
                }
            });
            col.Add(new Label
            {
                Text = day == DateTime.Today ? "今天" : day.ToString("M/d"),
                FontSize = 9.5, TextColor = Color.FromArgb("#B0A2AC"), HorizontalOptions = LayoutOptions.Center
            });
            RecentBar.Children.Add(col);
        }
    }

    private void PickWarmWord()
    {
        var rnd = new Random();
        var word = CareCatalog.WarmWords[rnd.Next(CareCatalog.WarmWords.Length)];
        // Avoids showing the same phrase twice in a row by stepping to the next one, wrapping with
        // modulo. With 5 phrases, a repeat at index 4 becomes index 0. With a single phrase the
        // repeat is allowed.
        if (word == _warm && CareCatalog.WarmWords.Length > 1)
            word = CareCatalog.WarmWords[(Array.IndexOf(CareCatalog.WarmWords, word) + 1) % CareCatalog.WarmWords.Length];
        _warm = word;
        WarmLabel.Text = "“" + word + "”";
    }

    private void OnNextWarm(object? sender, EventArgs e) => PickWarmWord();

    /// <summary>
    /// Reads the stored phrase without the quote marks added to the label.
    /// </summary>
    private void OnSpeakWarm(object? sender, EventArgs e) => Tts.SpeakAsync(_warm, "zh");

    // ───────────── 求助 ─────────────

    private void BuildChannels()
    {
        ChannelHost.Children.Clear();
        foreach (var ch in CareCatalog.Channels)
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 10
            };
            row.Add(new Label { Text = ch.Emoji, FontSize = 20, VerticalOptions = LayoutOptions.Start }, 0, 0);

            var body = new VerticalStackLayout { Spacing = 1 };
            body.Add(new Label
            {
                Text = ch.Urgent ? ch.Name + "（紧急）" : ch.Name,
                FontSize = 13.5, FontAttributes = FontAttributes.Bold,
                TextColor = ch.Urgent ? Color.FromArgb("#C62828") : Color.FromArgb("#4E3B45")
            });
            body.Add(new Label { Text = ch.When, FontSize = 11.5, TextColor = Color.FromArgb("#8A7B84"), LineHeight = 1.35 });
            row.Add(body, 1, 0);

            // Channels without a number are still listed, just with no dial button.
            if (!string.IsNullOrWhiteSpace(ch.Number))
            {
                // Copied to a local so the click handler captures this channel's number, not the
                // loop variable.
                var number = ch.Number!;
                var btn = new Button
                {
                    Text = "拨打", FontSize = 12, HeightRequest = 32, Padding = new Thickness(10, 0),
                    CornerRadius = 16,
                    BackgroundColor = ch.Urgent ? Color.FromArgb("#FFCDD2") : Color.FromArgb("#E3F2FD"),
                    TextColor = ch.Urgent ? Color.FromArgb("#B71C1C") : Color.FromArgb("#1565C0"),
                    VerticalOptions = LayoutOptions.Center
                };
                btn.Clicked += async (_, _) =>
                {
                    // If no dialer handles tel: links, the user is shown the number to dial by
                    // hand instead of nothing.
                    try { await Launcher.Default.OpenAsync("tel:" + number); }
                    catch { await DisplayAlert("拨号失败", "请手动拨打 " + number, "好"); }
                };
                row.Add(btn, 2, 0);
            }

            ChannelHost.Children.Add(new Frame
            {
                Padding = new Thickness(10, 9),
                CornerRadius = 14,
                HasShadow = false,
                BackgroundColor = ch.Urgent ? Color.FromArgb("#FFF5F5") : Color.FromArgb("#F7F9FC"),
                BorderColor = Colors.Transparent,
                Content = row
            });
        }
    }

    // ───────────── 进入二级页 ─────────────

    private async void OnOpenJournal(object? sender, EventArgs e) => await Navigation.PushAsync(new MoodJournalPage());
    private async void OnOpenDiary(object? sender, EventArgs e) => await Navigation.PushAsync(new DiaryPage());
    private async void OnOpenLessons(object? sender, EventArgs e) => await Navigation.PushAsync(new CareLessonPage("kids"));
    private async void OnOpenGrowthGuide(object? sender, EventArgs e) => await Navigation.PushAsync(new ParentGuidePage());
    private async void OnOpenChildPsych(object? sender, EventArgs e) => await Navigation.PushAsync(new ChildPsychPage());
    private async void OnOpenDepression(object? sender, EventArgs e) => await Navigation.PushAsync(new DepressionPage());
    private async void OnOpenEdu36(object? sender, EventArgs e) => await Navigation.PushAsync(new Edu36Page());
    private async void OnOpenParents(object? sender, EventArgs e) => await Navigation.PushAsync(new CareLessonPage("parents"));
    private async void OnOpenBreathing(object? sender, EventArgs e) => await Navigation.PushAsync(new BreathingPage());
    private async void OnOpenLetters(object? sender, EventArgs e) => await Navigation.PushAsync(new LetterToParentsPage());

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();
}
