using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Layouts;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 我的日记 —— 给孩子自己写心情的地方。
///
/// 和别的页面最大的不同：
///   1. 要密码。这里的内容是隐私，连家长面板都读不到；
///   2. 忘了密码，只有请家长用家长密码来重置 —— 把门打开得"漂亮"一点；
///   3. 全程离线，写完只存在这台设备上，不上传、不发送。
/// </summary>
public partial class DiaryPage : ContentPage
{
    private enum Screen { Lock, List, Editor }
    private enum LockMode { Setup, SetupConfirm, Unlock }

    private Screen _screen;
    private LockMode _mode;
    private string _pin = string.Empty;
    private string _firstPin = string.Empty;
    private bool _busy;
    private bool _opened;

    // 当前正在写的这一篇；null 表示这一次是新建的。
    private DiaryEntry? _editing;
    private string _moodId = string.Empty;

    private readonly List<Button> _keypadButtons = new();
    private readonly Dictionary<string, Frame> _moodCells = new();

    private IDispatcherTimer? _cooldownTimer;
    private int _cooldownLeft;

    public DiaryPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        BuildKeypad();
        BuildMoodPicker();
    }

    // ------------------------------------------------------------
    // 生命周期
    // ------------------------------------------------------------

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // 离开页面时会把"已打开"清掉，所以回到这一页就要重新验密码。
        if (_opened)
        {
            ShowList();
        }
        else
        {
            ShowLock();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // 没保存就离开的内容，走之前帮它存一下 —— 孩子写了半天不该白费。
        if (_screen == Screen.Editor) _ = SaveEditingAsync(silent: true);

        // Clearing this makes OnAppearing show the lock screen the next time the page is shown.
        _opened = false;
        _cooldownTimer?.Stop();
    }

    protected override bool OnBackButtonPressed()
    {
        if (_screen == Screen.Editor)
        {
            // 写作界面里按返回 = 存好回列表，而不是退出去。
            _ = SaveEditingAsync(silent: true);
            ShowList();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    // ------------------------------------------------------------
    // 锁屏：数字键盘
    // ------------------------------------------------------------

    private void BuildKeypad()
    {
        Keypad.Children.Clear();
        _keypadButtons.Clear();

        // The blank string holds the bottom-left slot. It is skipped, but i still advances, so "0"
        // lands in column 1 and ⌫ in column 2 of row 3.
        var keys = new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "", "0", "⌫" };
        for (var i = 0; i < keys.Length; i++)
        {
            // Skip with continue rather than removing the blank from the array. Removing it would
            // shift every later key's row and column.
            if (keys[i].Length == 0) continue;

            var text = keys[i];
            var button = new Button
            {
                Text = text,
                FontSize = text == "⌫" ? 19 : 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#5E35B1"),
                BackgroundColor = Colors.White,
                BorderColor = Color.FromArgb("#E6DCF8"),
                BorderWidth = 1,
                CornerRadius = 16,
                HeightRequest = 56,
                Padding = 0
            };
            if (text == "⌫")
            {
                button.Clicked += OnBackspace;
            }
            else
            {
                button.Clicked += (_, _) => AppendDigit(text);
            }

            // Position comes from the index in the keys array, not from the count of buttons
            // added. Example: i = 10 ("0") gives column 1, row 3.
            Grid.SetColumn(button, i % 3);
            Grid.SetRow(button, i / 3);
            Keypad.Children.Add(button);
            _keypadButtons.Add(button);
        }
    }

    private void ShowLock()
    {
        _screen = Screen.Lock;
        ListPanel.IsVisible = false;
        EditorPanel.IsVisible = false;
        LockPanel.IsVisible = true;
        LockButton.IsVisible = false;
        HeaderSub.Text = "只有你的密码能打开";

        _pin = string.Empty;
        _firstPin = string.Empty;
        _cooldownTimer?.Stop();
        SetKeypadEnabled(true);

        if (DiaryLock.IsSet)
        {
            _mode = LockMode.Unlock;
            LockEmoji.Text = "🔐";
            LockTitle.Text = "我的日记";
            LockSub.Text = "输入你的 4 位密码";
            ForgotButton.IsVisible = true;
            LockFoot.Text = "密码只保存在这台设备上，我们也不知道它是什么。";

            // 上一次被锁定还没解完就离开了 —— 继续把剩下的时间走完，不让它白白消失。
            var remaining = DiaryLock.RemainingLockSeconds;
            // Lockout time lives in DiaryLock, not in this page, so reopening the page resumes the
            // countdown. It does not restart it.
            if (remaining > 0) StartCooldown(remaining);
            else HideMsg();
        }
        else
        {
            _mode = LockMode.Setup;
            LockEmoji.Text = "📔";
            LockTitle.Text = "给自己设一个密码";
            LockSub.Text = "4 位数字，只有你知道。设好之后，只有你能打开这本日记。";
            ForgotButton.IsVisible = false;
            LockFoot.Text = "如果忘了密码，只能请家长用家长密码帮你重置——日记内容会保留，但家长也能看到。\n所以不想让人看到的东西，别写在这里。";
            HideMsg();
        }

        UpdateDots();
    }

    private void AppendDigit(string digit)
    {
        if (_busy || _pin.Length >= 4) return;
        _pin += digit;
        UpdateDots();
        // The fourth digit starts the check without awaiting it. _busy then makes further taps and
        // backspaces do nothing until the check finishes.
        if (_pin.Length == 4) _ = CompletePinAsync();
    }

    private void OnBackspace(object? sender, EventArgs e)
    {
        if (_busy || _pin.Length == 0) return;
        _pin = _pin[..^1];
        UpdateDots();
    }

    private void UpdateDots()
    {
        var filled = _pin.Length;
        var dots = new string[4];
        for (var i = 0; i < 4; i++) dots[i] = i < filled ? "●" : "○";
        DotsLabel.Text = string.Join(" ", dots);
    }

    private async Task CompletePinAsync()
    {
        // This guards against a second call while the first is still waiting on the hint prompt.
        if (_busy) return;
        _busy = true;
        try
        {
            switch (_mode)
            {
                case LockMode.Setup:
                    _firstPin = _pin;
                    _pin = string.Empty;
                    _mode = LockMode.SetupConfirm;
                    LockTitle.Text = "再输一次";
                    LockSub.Text = "确认一下，别记错了";
                    UpdateDots();
                    HideMsg();
                    break;

                case LockMode.SetupConfirm:
                    if (_pin == _firstPin)
                    {
                        // The PIN is stored before the hint prompt opens. Cancelling or dismissing
                        // the prompt still leaves a valid PIN, just with no hint.
                        DiaryLock.SetPin(_pin, string.Empty);
                        _pin = string.Empty;
                        UpdateDots();

                        // 提示是选填的 —— 能帮忙回忆，但别让它变成泄露密码的捷径。
                        var hint = await DisplayPromptAsync(
                            "要不要留个提示？",
                            "忘记密码时，这句话会显示在锁屏上。别把密码写在这里。",
                            accept: "保存", cancel: "不用了",
                            placeholder: "比如：我最喜欢的那首歌", maxLength: 20);
                        // A blank or whitespace-only answer keeps the empty hint set above.
                        // Anything else is stored trimmed.
                        if (!string.IsNullOrWhiteSpace(hint)) DiaryLock.SetHint(hint.Trim());

                        Unlock();
                    }
                    else
                    {
                        // A mismatch restarts setup from the first entry, so the child never
                        // confirms against a half-forgotten first PIN.
                        _mode = LockMode.Setup;
                        _firstPin = string.Empty;
                        _pin = string.Empty;
                        LockTitle.Text = "给自己设一个密码";
                        LockSub.Text = "4 位数字，只有你知道";
                        UpdateDots();
                        Msg("两次不一样，重新设一次");
                    }
                    break;

                case LockMode.Unlock:
                    VerifyPin();
                    break;
            }
        }
        finally
        {
            _busy = false;
        }
    }

    private void VerifyPin()
    {
        var result = DiaryLock.Verify(_pin, out var secondsLeft);
        // The typed PIN is cleared before the result is handled, so every outcome leaves the dots
        // empty.
        _pin = string.Empty;
        UpdateDots();

        switch (result)
        {
            case DiaryUnlockResult.Ok:
                Unlock();
                break;

            case DiaryUnlockResult.Locked:
                StartCooldown(secondsLeft);
                break;

            case DiaryUnlockResult.NotSet:
                // 还没有密码 —— 回到锁屏，让他重新设一个。
                ShowLock();
                break;

            default:
                // A wrong PIN that also reports seconds left means this failure just triggered the
                // lockout. The countdown replaces the "wrong" message.
                if (secondsLeft > 0)
                {
                    StartCooldown(secondsLeft);
                    break;
                }
                var hint = DiaryLock.Hint;
                // The hint appears only from the second recorded failure onward, and only when one
                // was saved.
                Msg(DiaryLock.Fails >= 2 && !string.IsNullOrWhiteSpace(hint)
                    ? $"不对哦。提示：{hint}"
                    : "不对哦，再想想");
                break;
        }
    }

    private void StartCooldown(int seconds)
    {
        _cooldownLeft = seconds;
        SetKeypadEnabled(false);
        Msg($"试了太多次，等 {_cooldownLeft} 秒再试");

        // Any running countdown is stopped first. Otherwise two timers would each decrement
        // _cooldownLeft and the count would drop twice per second.
        _cooldownTimer?.Stop();
        _cooldownTimer = Dispatcher.CreateTimer();
        _cooldownTimer.Interval = TimeSpan.FromSeconds(1);
        _cooldownTimer.Tick += (_, _) =>
        {
            _cooldownLeft--;
            // The label shows the seconds still left after each tick. Starting at 30, the keypad
            // re-enables on the 30th tick, when the count reaches 0.
            if (_cooldownLeft > 0)
            {
                Msg($"试了太多次，等 {_cooldownLeft} 秒再试");
                return;
            }
            _cooldownTimer?.Stop();
            SetKeypadEnabled(true);
            // After the lockout the keypad is re-enabled on any screen. The "try again" text is
            // shown only while the lock screen is visible.
            if (_screen == Screen.Lock) Msg("可以再试了", error: false);
        };
        _cooldownTimer.Start();
    }

    private void SetKeypadEnabled(bool enabled)
    {
        foreach (var button in _keypadButtons) button.IsEnabled = enabled;
    }

    private void Msg(string text, bool error = true)
    {
        LockMsg.Text = text;
        LockMsg.TextColor = Color.FromArgb(error ? "#E57373" : "#43A047");
        LockMsg.IsVisible = true;
    }

    private void HideMsg() => LockMsg.IsVisible = false;

    // ------------------------------------------------------------
    // 忘记密码 —— 漂亮的小门
    //
    // 日记密码由孩子自己设，别人（包括家长）都不知道它是什么，没法"看到"。
    // 但家长可以用【家长密码】把它重置掉，可以只重置密码，也可以连内容一起清空。
    // ------------------------------------------------------------

    private void Unlock()
    {
        _opened = true;
        _pin = string.Empty;
        _cooldownTimer?.Stop();
        SetKeypadEnabled(true);
        ShowList();
    }

    private async void OnLockNow(object? sender, EventArgs e)
    {
        // Here the save is awaited before locking, so the draft is stored before _editing is
        // dropped.
        if (_screen == Screen.Editor) await SaveEditingAsync(silent: true);
        _editing = null;
        _opened = false;
        ShowLock();
    }

    private async void OnForgot(object? sender, EventArgs e)
    {
        var go = await DisplayAlert("忘记密码了？",
            "日记密码只有你自己知道，我们也没法帮你找回。\n\n" +
            "可以让家长用「家长密码」帮你重置。重置后日记内容都还在，但家长也能打开看到。\n\n" +
            "如果家长密码还没设置，请先到「家长中心」里设一个。",
            "让家长重置", "再想想");
        if (!go) return;

        // If the settings service is not available, the dialog closes with no message and nothing
        // changes.
        var settings = ServiceProvider.GetOrDefault<ISettingsService>();
        if (settings is null) return;

        if (!settings.HasPin)
        {
            await DisplayAlert("还没设家长密码", "请家长打开首页右上角的设置，进入「家长中心」先设置一个家长密码，再回来重置日记密码。", "好");
            return;
        }

        var input = await DisplayPromptAsync("家长密码", "请家长输入家长密码（不是日记密码）",
            accept: "确定", cancel: "取消", maxLength: 8, keyboard: Keyboard.Numeric);
        // A null result means the parent cancelled. An empty string still goes to VerifyPin.
        if (input is null) return; // 按了取消
        if (!settings.VerifyPin(input))
        {
            await DisplayAlert("密码不对", "家长密码不正确，没有做任何改动。", "好");
            return;
        }

        var action = await DisplayActionSheet("重置方式", "取消", null,
            "只重置日记密码（内容保留）", "重置并清空全部日记");
        // A null action means the sheet was dismissed without a choice.
        if (action is null or "取消") return;

        // The choice is matched by the prefix of its button text. These strings must stay in sync
        // with the ones passed to DisplayActionSheet.
        if (action.StartsWith("重置并清空", StringComparison.Ordinal))
        {
            var sure = await DisplayAlert("确定清空？",
                $"这本日记里的 {DiaryStore.Count} 篇内容会被永久删除，删了就找不回来了。",
                "确定删除", "算了");
            if (!sure) return;

            // Entries are erased before the lock is reset. After this, ShowLock finds no PIN and
            // enters setup mode.
            DiaryStore.ClearAll();
            DiaryLock.Reset();
            _editing = null;
            ShowLock();
            await DisplayAlert("已清空", "日记本已经清空，请重新设一个密码。", "好");
            return;
        }

        // Only the PIN is reset here. The entries stay readable to whoever sets the next PIN.
        DiaryLock.Reset();
        _editing = null;
        ShowLock();
        await DisplayAlert("密码已重置", $"日记内容都还在（{DiaryStore.Count} 篇），请重新设一个密码。\n\n下次想不起来，可以再请家长帮忙。", "好");
    }

    // ------------------------------------------------------------
    // 列表页
    // ------------------------------------------------------------

    private void ShowList()
    {
        _screen = Screen.List;
        LockPanel.IsVisible = false;
        EditorPanel.IsVisible = false;
        ListPanel.IsVisible = true;
        LockButton.IsVisible = true;
        HeaderSub.Text = "已经打开 · 离开会自动锁上";

        PromptLabel.Text = DiaryCatalog.PromptOfDay();
        RefreshStats();
        BuildEntries();
    }

    private void RefreshStats()
    {
        CountLabel.Text = DiaryStore.Count.ToString();
        MonthLabel.Text = DiaryStore.ThisMonthCount().ToString();
        StreakLabel.Text = DiaryStore.Streak().ToString();
    }

    private void BuildEntries()
    {
        EntryHost.Children.Clear();

        // Whitespace-only search text counts as no search.
        var keyword = SearchEntry.Text?.Trim() ?? string.Empty;
        var entries = DiaryStore.Search(keyword);

        var searching = keyword.Length > 0;
        var nothing = entries.Count == 0;
        // The "no diary yet" block shows only when there are no entries and no search. A search
        // with no matches shows the inline card instead.
        EmptyState.IsVisible = nothing && !searching;

        if (nothing && searching)
        {
            EntryHost.Children.Add(new Frame
            {
                Padding = new Thickness(14, 16),
                CornerRadius = 16,
                HasShadow = false,
                BackgroundColor = Colors.White,
                BorderColor = Color.FromArgb("#EDE4FB"),
                Content = new Label
                {
                    Text = $"没有找到包含「{keyword}」的日记",
                    FontSize = 12.5,
                    TextColor = Color.FromArgb("#9C8FB5"),
                    HorizontalOptions = LayoutOptions.Center
                }
            });
            return;
        }

        foreach (var entry in entries) EntryHost.Children.Add(BuildEntryCard(entry));
    }

    private View BuildEntryCard(DiaryEntry entry)
    {
        // An entry whose Date cannot be parsed is shown under today's date. The stored value is
        // left unchanged.
        var when = DateTime.TryParse(entry.Date, out var d) ? d : DateTime.Today;

        var card = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new(GridLength.Auto),
                new(GridLength.Star)
            },
            ColumnSpacing = 10
        };

        // 左边的日期块
        var dateBlock = new VerticalStackLayout
        {
            Spacing = 0,
            WidthRequest = 50,
            VerticalOptions = LayoutOptions.Start
        };
        dateBlock.Children.Add(new Label
        {
            Text = when.Day.ToString("00"),
            FontSize = 21,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#7E57C2"),
            HorizontalOptions = LayoutOptions.Center
        });
        dateBlock.Children.Add(new Label
        {
            Text = $"{when.Month} 月",
            FontSize = 10.5,
            TextColor = Color.FromArgb("#9C8FB5"),
            HorizontalOptions = LayoutOptions.Center
        });

        // 中间：题目 + 摘要
        var middle = new VerticalStackLayout { Spacing = 3 };
        middle.Children.Add(new Label
        {
            Text = (entry.Mood is null ? string.Empty : entry.Mood.Emoji + " ") + entry.TitleOrFallback,
            FontSize = 14.5,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#4A3B6B"),
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation
        });
        middle.Children.Add(new Label
        {
            Text = entry.Preview,
            FontSize = 12,
            TextColor = Color.FromArgb("#8E7FA8"),
            MaxLines = 2,
            LineBreakMode = LineBreakMode.TailTruncation,
            LineHeight = 1.35
        });
        middle.Children.Add(new Label
        {
            Text = $"{entry.Time} · {entry.Words} 字",
            FontSize = 10.5,
            TextColor = Color.FromArgb("#B3A6C9")
        });

        card.Children.Add(dateBlock);
        Grid.SetColumn(middle, 1);
        card.Children.Add(middle);

        var frame = new Frame
        {
            Padding = new Thickness(12, 10),
            CornerRadius = 18,
            HasShadow = false,
            BackgroundColor = Colors.White,
            BorderColor = Color.FromArgb("#EDE4FB"),
            Content = card
        };
        frame.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () => await OpenEditorAsync(entry.Id))
        });

        return frame;
    }

    private void OnSearchChanged(object? sender, TextChangedEventArgs e) => BuildEntries();

    private void OnNextPrompt(object? sender, EventArgs e) => PromptLabel.Text = DiaryCatalog.NextPrompt();

    private async void OnNewEntry(object? sender, EventArgs e) => await OpenEditorAsync(null);

    // ------------------------------------------------------------
    // 写作界面
    // ------------------------------------------------------------

    private void BuildMoodPicker()
    {
        MoodHost.Children.Clear();
        _moodCells.Clear();

        var moods = CareCatalog.Moods;
        for (var i = 0; i < moods.Length; i++)
        {
            var mood = moods[i];
            var cell = new Frame
            {
                Padding = 0,
                HeightRequest = 40,
                CornerRadius = 12,
                HasShadow = false,
                BackgroundColor = Color.FromArgb("#F8F5FF"),
                BorderColor = Colors.Transparent,
                Content = new Label
                {
                    Text = mood.Emoji,
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            cell.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => ToggleMood(mood.Id))
            });

            // Each mood takes column i of MoodHost's single row. The grid's column definitions
            // come from the XAML.
            Grid.SetColumn(cell, i);
            Grid.SetRow(cell, 0);
            MoodHost.Children.Add(cell);
            _moodCells[mood.Id] = cell;
        }
    }

    private void ToggleMood(string moodId)
    {
        // 同一份心情再点一次 = 取消选择，不强制孩子每一篇都选一个。
        _moodId = _moodId == moodId ? string.Empty : moodId;
        UpdateMoodSelection();
    }

    private void UpdateMoodSelection()
    {
        foreach (var (id, cell) in _moodCells)
        {
            var selected = id == _moodId;
            cell.BackgroundColor = Color.FromArgb(selected ? "#EDE7F6" : "#F8F5FF");
            cell.BorderColor = selected ? Color.FromArgb("#7E57C2") : Colors.Transparent;
        }
    }

    private async Task OpenEditorAsync(string? id)
    {
        if (id is null)
        {
            _editing = new DiaryEntry();
        }
        else
        {
            _editing = DiaryStore.Get(id);
            // The entry may have been deleted since the list was built. Rebuilding the list drops
            // the stale card.
            if (_editing is null)
            {
                await DisplayAlert("找不到这一篇", "可能已经被删掉了。", "好");
                BuildEntries();
                return;
            }
        }

        _moodId = _editing.MoodId;
        EditorDateLabel.Text = _editing.DateLabel;
        TitleEntry.Text = _editing.Title;
        BodyEditor.Text = _editing.Body;
        // Delete is offered only for entries that were opened from the store, not for new ones.
        DeleteButton.IsVisible = id is not null;
        UpdateMoodSelection();
        UpdateWordCount();

        _screen = Screen.Editor;
        LockPanel.IsVisible = false;
        ListPanel.IsVisible = false;
        EditorPanel.IsVisible = true;
        LockButton.IsVisible = true;
        HeaderSub.Text = "正在写 · 离开会自动保存";
    }

    private void OnBodyChanged(object? sender, TextChangedEventArgs e) => UpdateWordCount();

    private void UpdateWordCount()
    {
        WordCountLabel.Text = $"{DiaryCatalog.CountWords(BodyEditor.Text)} 字";
    }

    private async Task<bool> SaveEditingAsync(bool silent)
    {
        // With nothing open there is nothing to save, so callers get false and no dialog.
        if (_editing is null) return false;

        var title = (TitleEntry.Text ?? string.Empty).Trim();
        // The title is fully trimmed. The body keeps its leading whitespace and loses only its
        // trailing whitespace.
        var body = (BodyEditor.Text ?? string.Empty).TrimEnd();

        // 一个字都没写就别留一篇空壳 —— 列表里会冒出没有标题也没有内容的空卡片。
        if (title.Length == 0 && DiaryCatalog.CountWords(body) == 0)
        {
            if (!silent) await DisplayAlert("还没写呢", "写一句话再保存吧。", "好");
            return false;
        }

        _editing.Title = title;
        _editing.Body = body;
        _editing.MoodId = _moodId;

        var ok = DiaryStore.Save(_editing);
        // A failed silent save shows no message. The draft is lost when the caller clears
        // _editing.
        if (!ok && !silent)
        {
            await DisplayAlert("没存下来", "手机的存储空间可能满了，等一会儿再试一次。", "好");
        }
        return ok;
    }

    private async void OnSaveEntry(object? sender, EventArgs e)
    {
        // The editor stays open when the save fails or is refused, so the text is not lost.
        if (!await SaveEditingAsync(silent: false)) return;
        _editing = null;
        ShowList();
    }

    private async void OnBackToList(object? sender, EventArgs e)
    {
        // The result is ignored. Leaving the editor always discards the in-memory draft, saved or
        // not.
        await SaveEditingAsync(silent: true);
        _editing = null;
        ShowList();
    }

    private async void OnDeleteEntry(object? sender, EventArgs e)
    {
        if (_editing is null) return;
        var sure = await DisplayAlert("删掉这一篇？", "删了就找不回来了。", "删掉", "算了");
        if (!sure) return;

        // The entry is removed by id. The open copy is dropped right after, so nothing can save it
        // back.
        DiaryStore.Delete(_editing.Id);
        _editing = null;
        ShowList();
    }

    private async void OnSpeakEntry(object? sender, EventArgs e)
    {
        var text = (BodyEditor.Text ?? string.Empty).Trim();
        if (text.Length == 0)
        {
            await DisplayAlert("还没写呢", "写几句再让系统读给你听。", "好");
            return;
        }
        try
        {
            // Any failure from speech is reported as a missing Chinese voice. No error detail is
            // shown.
            await Helpers.Tts.SpeakAsync(text, "zh");
        }
        catch
        {
            await DisplayAlert("读不出来", "这台设备可能还没装中文语音包，可以在系统设置里装一个。", "好");
        }
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        // In the editor, the header back button acts like "← 日记本" and returns to the list. It
        // leaves the page only from the other screens.
        if (_screen == Screen.Editor)
        {
            await SaveEditingAsync(silent: true);
            _editing = null;
            ShowList();
            return;
        }
        await Navigation.PopAsync();
    }
}
