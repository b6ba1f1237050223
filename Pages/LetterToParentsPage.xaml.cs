#pragma warning disable MAUIX2002
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 想对爸妈说：孩子能自己写一句话，存在这台设备上。
/// 想说的，总得有个地方放进去——不然就只剩孩子一个人在想。
/// </summary>
public partial class LetterToParentsPage : ContentPage
{
    // 不拿这些字去判断孩子写得对不对了——他写的就是他的话。
    // 它们只是开个头，照着写或者自己写都行。
    private static readonly string[] Starters =
    {
        "妈妈，我今天学会了一件事：",
        "爸爸，我有句话一直没说：",
        "我这周最想告诉你们的是：",
        "你们不在的时候，我有点怕的是：",
        "我想你们了，我最近过得……",
        "等你们回来，我想和你们一起："
    };

    /// <summary>
    /// The page draws its own back button in the header, so the system navigation bar is hidden.
    /// </summary>
    public LetterToParentsPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        BuildStarters();
        RenderLetters();
    }

    private void BuildStarters()
    {
        // Clearing first means building the chips again never doubles them.
        StarterHost.Children.Clear();
        foreach (var starter in Starters)
        {
            var chip = new Button
            {
                Text = starter,
                FontSize = 12.5,
                HeightRequest = 40,
                Padding = new Thickness(14, 0),
                CornerRadius = 14,
                BackgroundColor = Color.FromArgb("#F2F7FF"),
                TextColor = Color.FromArgb("#31597F"),
                HorizontalOptions = LayoutOptions.Start
            };
            var copy = starter;
            chip.Clicked += (_, _) =>
            {
                // 续在后面，而不是替换掉——孩子可能已经写了一半了。
                LetterEditor.Text = (LetterEditor.Text ?? string.Empty) + copy;
            };
            StarterHost.Children.Add(chip);
        }
    }

    private void RenderLetters()
    {
        // This runs again after each save or delete, so old rows are cleared first to avoid
        // duplicates.
        LetterHost.Children.Clear();
        var letters = CareJournal.Letters();
        // With no letters, a gentle hint replaces the list instead of leaving it blank.
        if (letters.Count == 0)
        {
            LetterHost.Children.Add(new Label
            {
                Text = "还没有写过。想他们的时候，就写一句吧。",
                FontSize = 13,
                TextColor = Color.FromArgb("#8AA3BC"),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 16)
            });
            return;
        }

        for (var i = 0; i < letters.Count; i++)
        {
            var letter = letters[i];
            // A for loop shares one variable across iterations, so each delete handler needs its
            // own copy or every button would hold the final count.
            var index = i;
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            var textStack = new VerticalStackLayout { Spacing = 4 };
            textStack.Add(new Label
            {
                Text = letter.Text,
                FontSize = 14,
                TextColor = Color.FromArgb("#2F4A6B"),
                LineHeight = 1.45
            });
            textStack.Add(new Label
            {
                // 留下时间，孩子自己看得出哪句是刚才写的。
                Text = letter.TimeText,
                FontSize = 10.5,
                TextColor = Color.FromArgb("#9AB0C6")
            });
            grid.Add(textStack, 0, 0);

            var actions = new VerticalStackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Start
            };
            var speakBtn = new Button
            {
                Text = "🔊",
                FontSize = 14,
                WidthRequest = 36,
                HeightRequest = 34,
                Padding = 0,
                CornerRadius = 10,
                BackgroundColor = Color.FromArgb("#E3F2FD"),
                TextColor = Color.FromArgb("#1565C0")
            };
            speakBtn.Clicked += (_, _) => Tts.SpeakAsync(letter.Text, "zh");
            var deleteBtn = new Button
            {
                Text = "🗑",
                FontSize = 13,
                WidthRequest = 36,
                HeightRequest = 34,
                Padding = 0,
                CornerRadius = 10,
                BackgroundColor = Color.FromArgb("#FDECEA"),
                TextColor = Color.FromArgb("#C04848")
            };
            // Nothing is removed unless the child confirms, and the prompt repeats the letter so
            // they can see which one goes.
            deleteBtn.Clicked += async (_, _) =>
            {
                var ok = await DisplayAlert("删掉这一句？", letter.Text, "删掉", "算了");
                if (!ok) return;
                // The index is the letter's position when this list was built, so the list is
                // rebuilt after every delete to keep each button's index matching what it shows.
                CareJournal.DeleteLetter(index);
                RenderLetters();
            };
            actions.Add(speakBtn);
            actions.Add(deleteBtn);
            grid.Add(actions, 1, 0);

            LetterHost.Children.Add(new Frame
            {
                Padding = new Thickness(12, 10),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Colors.White,
                BorderColor = Color.FromArgb("#E3EEFB"),
                Content = grid
            });
        }
    }

    private void OnSpeakDraft(object? sender, EventArgs e)
    {
        // Uses the same check as saving, so reading aloud and saving reject the same empty drafts.
        var text = LetterEditor.Text?.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            DisplayAlert("还没写呢", "先写一句，再读给你听。", "好");
            return;
        }
        // 孩子起一句话不容易，起完先自己听一遍。
        Tts.SpeakAsync(text, "zh");
    }

    private async void OnSave(object? sender, EventArgs e)
    {
        // Trimmed text is what gets stored, and whitespace-only input counts as nothing written.
        var text = LetterEditor.Text?.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            await DisplayAlert("还没写呢", "写一句想对他们说的话吧。", "好");
            return;
        }
        CareJournal.AddLetter(text);
        // The editor is emptied only after the letter is stored, so a save that throws leaves the
        // draft in place.
        LetterEditor.Text = string.Empty;
        // Rebuild so the new letter shows in the list straight away.
        RenderLetters();

        // A failed sound must not stop the save confirmation, since the letter is already stored
        // by this point.
        try { ServiceProvider.Get<ISoundService>().PlayCorrect(); } catch { }
        await DisplayAlert("存好了", "这句话已经保存在这台手机上了。\n\n想让他们听到的话，可以点 🔊 读出来，再念给他们听。", "好");
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
