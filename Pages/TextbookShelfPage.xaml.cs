using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

/// <summary>电子课本书架：顶部科目切换 → 学段切换 → 宫格课本，点开看课本。</summary>
public partial class TextbookShelfPage : ContentPage
{
    private static readonly Color BrandColor = Color.FromArgb("#00695C");
    private static readonly Color BrandSoft = Color.FromArgb("#B2DFDB");
    private static readonly Color ChipOn = Color.FromArgb("#00897B");

    private readonly ITextbookService _books;
    private readonly ObservableCollection<TextbookTile> _tiles = new();
    private readonly List<Button> _subjectChips = new();
    private readonly List<Button> _gradeChips = new();

    private TextbookShelf? _shelf;
    private TextbookEdition? _edition;
    private int _grade = 0;     // 0=全部
    private string _subject = string.Empty;
    private bool _loading;

    public TextbookShelfPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        // Resolved from the service locator, not injected, so the page can be built with a
        // parameterless constructor; the service must be registered before the page is created.
        _books = ServiceProvider.Get<ITextbookService>();
        BooksView.ItemsSource = _tiles;
        // Fire-and-forget: the constructor cannot await, and any exception thrown by GetShelfAsync
        // is not observed here.
        _ = LoadAsync();
    }

    private async Task LoadAsync(bool force = false)
    {
        // Drops a refresh that arrives while a load is in flight rather than queuing it; the
        // caller gets no signal that nothing ran.
        if (_loading) return;
        _loading = true;
        SetBusy(true);
        try
        {
            _shelf = await _books.GetShelfAsync(force);
        }
        finally
        {
            // Cleared in finally so a failed fetch does not leave the page stuck as loading, which
            // would block every later retry.
            _loading = false;
            SetBusy(false);
        }

        if (_shelf == null || _shelf.Editions.Count == 0)
        {
            // The retry button only appears when online content is enabled; otherwise retrying
            // cannot help until a parent sets the server address.
            ShowEmpty(_books.OnlineEnabled
                ? "没有连上课本服务器。\n请家长确认服务端已启动、地址填写正确，再点下面的按钮重试。"
                : "电子课本放在家长服务器上。\n请家长在「家长中心 → 在线内容」里打开开关并填写服务器地址。",
                showRetry: _books.OnlineEnabled);
            return;
        }

        // 没有科目字典（旧服务器）时退化成单科目
        if (_shelf.Subjects.Count == 0)
        {
            // Id is empty and every edition's Subject is forced to empty so that EditionsOfSubject
            // matches them all under this one placeholder subject.
            _shelf.Subjects.Add(new TextbookSubject { Id = string.Empty, Name = "课本", Icon = "📚" });
            foreach (var e in _shelf.Editions) e.Subject = string.Empty;
        }

        var keepSubject = _subject;
        // Keeps the child's subject across a refresh if it still exists, otherwise falls back to
        // the first subject. Subjects is non-empty here because of the placeholder above.
        _subject = _shelf.Subjects.Any(x => x.Id == keepSubject) ? keepSubject : _shelf.Subjects[0].Id;

        var keepEdition = _edition?.Id;
        var ofSubject = EditionsOfSubject;
        // Same rule for the edition; it can still end up null if the chosen subject has no
        // editions, and the grade bar and grid then stay empty.
        _edition = ofSubject.FirstOrDefault(e => e.Id == keepEdition) ?? ofSubject.FirstOrDefault();

        // Order matters: each bar reads _subject, _edition and _grade, which must be settled
        // first.
        BuildSubjectBar();
        BuildEditionBar();
        BuildGradeBar();
        RenderBooks();
    }

    /// <summary>当前科目下的学段。</summary>
    private List<TextbookEdition> EditionsOfSubject => _shelf == null
        ? new List<TextbookEdition>()
        : _shelf.Editions.Where(e =>
            string.Equals(e.Subject ?? string.Empty, _subject ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>顶部「科目」第一排切换。只有 1 个科目（或没有）时收起这一行。</summary>
    private void BuildSubjectBar()
    {
        SubjectBar.Children.Clear();
        _subjectChips.Clear();
        if (_shelf == null) return;
        SubjectBar.IsVisible = _shelf.Subjects.Count > 1;

        foreach (var sub in _shelf.Subjects)
        {
            var s = sub;
            // Subject ids are compared exactly here, while EditionsOfSubject ignores case, so ids
            // differing only in case may show editions without lighting the chip.
            var on = _subject == sub.Id;
            var books = _shelf.Editions.Where(e =>
                string.Equals(e.Subject ?? string.Empty, sub.Id, StringComparison.OrdinalIgnoreCase))
                .SelectMany(e => e.Books).ToList();

            var btn = new Button
            {
                Text = $"{sub.ChipText} {books.Count(b => !b.Legacy)} 册",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 40,
                CornerRadius = 20,
                Padding = new Thickness(18, 0),
                BackgroundColor = on ? BrandColor : Colors.White,
                TextColor = on ? Colors.White : BrandColor,
                BorderColor = BrandSoft,
                BorderWidth = on ? 0 : 1
            };
            btn.Clicked += (_, _) =>
            {
                if (_subject == s.Id) return;
                _subject = s.Id;
                // Switching subject resets the edition and sets grade to 0, meaning all, because
                // the old grade may not exist in the new subject.
                _edition = EditionsOfSubject.FirstOrDefault();
                _grade = 0;
                BuildSubjectBar();
                BuildEditionBar();
                BuildGradeBar();
                RenderBooks();
            };
            _subjectChips.Add(btn);
            SubjectBar.Children.Add(btn);
        }
    }

    /// <summary>学段切换。</summary>
    private void BuildEditionBar()
    {
        EditionBar.Children.Clear();
        if (_shelf == null) return;
        var editions = EditionsOfSubject;

        foreach (var ed in editions)
        {
            var edition = ed;
            var on = _edition?.Id == edition.Id;
            var btn = new Button
            {
                Text = $"{edition.ShortName} {edition.Books.Count(b => !b.Legacy)} 册",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 36,
                CornerRadius = 18,
                Padding = new Thickness(16, 0),
                BackgroundColor = on ? BrandColor : Colors.White,
                TextColor = on ? Colors.White : BrandColor,
                BorderColor = BrandSoft,
                BorderWidth = on ? 0 : 1
            };
            btn.Clicked += (_, _) =>
            {
                if (_edition?.Id == edition.Id) return;
                _edition = edition;
                _grade = 0;
                BuildEditionBar();
                BuildGradeBar();
                RenderBooks();
            };
            EditionBar.Children.Add(btn);
        }

        var all = editions.SelectMany(e => e.Books).ToList();
        var current = all.Count(b => !b.Legacy);
        // Shows a second figure only when legacy books exist, e.g. 10 books with 3 legacy gives "共
        // 10 册（现行 7）".
        CountLabel.Text = current == all.Count ? $"共 {all.Count} 册" : $"共 {all.Count} 册（现行 {current}）";
    }

    /// <summary>按「实际数据」生成年级筛选：全部 / 一年级 / 二年级 / …</summary>
    private void BuildGradeBar()
    {
        GradeBar.Children.Clear();
        _gradeChips.Clear();
        if (_edition == null) return;

        AddGradeChip(0, "全部");
        var maxInData = _edition.Books.Count > 0 ? _edition.Books.Max(b => b.Grade) : 0;
        // The loop runs to the higher of the declared MaxGrade and the highest grade in the data,
        // but grades with no books are skipped, so chips follow the actual data.
        for (var g = 1; g <= Math.Max(_edition.MaxGrade, maxInData); g++)
        {
            if (_edition.Books.All(b => b.Grade != g)) continue;   // 这本版本没有这一年级
            AddGradeChip(g, GradeText(g));
        }
    }

    private void AddGradeChip(int grade, string text)
    {
        var on = _grade == grade;
        var btn = new Button
        {
            Text = text,
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 32,
            CornerRadius = 16,
            Padding = new Thickness(14, 0),
            BackgroundColor = on ? ChipOn : Colors.White,
            TextColor = on ? Colors.White : BrandColor,
            BorderColor = BrandSoft,
            BorderWidth = on ? 0 : 1
        };
        btn.Clicked += (_, _) =>
        {
            if (_grade == grade) return;
            _grade = grade;
            // Restyles the chips in place instead of rebuilding the bar, so the clicked button
            // stays valid.
            foreach (var chip in _gradeChips) StyleChip(chip, chip == btn);
            RenderBooks();
        };
        _gradeChips.Add(btn);
        GradeBar.Children.Add(btn);
    }

    private static void StyleChip(Button b, bool on)
    {
        b.BackgroundColor = on ? ChipOn : Colors.White;
        b.TextColor = on ? Colors.White : BrandColor;
        b.BorderWidth = on ? 0 : 1;
    }

    private static string GradeText(int grade) => grade switch
    {
        1 => "一年级", 2 => "二年级", 3 => "三年级",
        4 => "四年级", 5 => "五年级", 6 => "六年级",
        _ => $"{grade}年级"
    };

    private void RenderBooks()
    {
        _tiles.Clear();
        if (_edition == null) return;

        var books = _edition.Books.Where(b => _grade == 0 || b.Grade == _grade)
            .OrderBy(b => b.Grade).ThenBy(b => b.Term).ThenBy(b => b.Legacy).ToList();

        foreach (var b in books)
        {
            var cover = _books.CoverUrl(b);
            _tiles.Add(new TextbookTile
            {
                Book = b,
                Cover = string.IsNullOrEmpty(cover) ? null : ImageSource.FromUri(new Uri(cover))
            });
        }

        var empty = books.Count == 0;
        BooksView.IsVisible = !empty;
        if (empty)
            ShowEmpty("这个年级还没有课本，换一个年级看看～", showRetry: false);
        else
            EmptyPanel.IsVisible = false;
    }

    private async void OnBookSelected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is not TextbookTile tile) return;
        // Clearing the selection lets the same tile be tapped again; this re-raises
        // SelectionChanged, which the pattern check above ignores.
        BooksView.SelectedItem = null;
        // Books with no pages are not opened.
        if (tile.Book.Pages <= 0) return;
        await Navigation.PushAsync(new TextbookReaderPage(tile.Book));
    }

    private async void OnBack(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void OnRefresh(object? sender, EventArgs e)
    {
        // Hides the message first so a stale error does not stay on screen; SetBusy then hides the
        // grid while loading.
        EmptyPanel.IsVisible = false;
        BooksView.IsVisible = true;
        await LoadAsync(force: true);
    }

    private void SetBusy(bool busy)
    {
        Busy.IsRunning = busy;
        Busy.IsVisible = busy;
        if (busy)
        {
            BooksView.IsVisible = false;
            EmptyPanel.IsVisible = false;
        }
    }

    private void ShowEmpty(string text, bool showRetry)
    {
        BooksView.IsVisible = false;
        EmptyPanel.IsVisible = true;
        EmptyText.Text = text;
        EmptyAction.IsVisible = showRetry;
    }
}
