using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

/// <summary>
/// 古诗学习（MAUI 版）：分类筛选 + 卡片列表；点击进入详情。
/// </summary>
public partial class PoemWorldPage : ContentPage
{
    private readonly ObservableCollection<Poem> _poems = new();
    private readonly List<Button> _chips = new();
    private string _category = "全部";

    public PoemWorldPage()
    {
        InitializeComponent();
        Helpers.LearnCheckIn.Attach(this, "古诗学习", "📜", "poem", 2, "在古诗学习里读诗");
        NavigationPage.SetHasNavigationBar(this, false);
        PoemList.ItemsSource = _poems;
        // Chips must exist before SelectCategory runs, or the first highlight has no chips to
        // style.
        BuildChips();
        SelectCategory("全部");
    }

    /// <summary> 生成分类标签：全部 + 各分类 + 数量。 </summary>
    private void BuildChips()
    {
        // Clearing both the bar and _chips keeps them in step, so UpdateChipStyles only restyles
        // chips that are on screen.
        ChipBar.Children.Clear();
        _chips.Clear();
        AddChip("全部", PoemData.All.Count);
        foreach (var c in PoemData.Categories)
            AddChip(c, PoemData.CountOf(c));
    }

    private void AddChip(string name, int count)
    {
        string emoji = name == "全部" ? "📚" : PoemData.EmojiOf(name);
        var chip = new Button
        {
            Text = $"{emoji} {name} {count}",
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HeightRequest = 40,
            CornerRadius = 20,
            Padding = new Thickness(14, 0),
            BorderWidth = 0,
            CommandParameter = name,
        };
        chip.Clicked += OnChipClicked;
        ChipBar.Children.Add(chip);
        _chips.Add(chip);
    }

    private void OnChipClicked(object? sender, EventArgs e)
    {
        if (sender is Button b && b.CommandParameter is string name)
            SelectCategory(name);
    }

    private void SelectCategory(string name)
    {
        _category = name;
        _poems.Clear();
        foreach (var p in PoemData.ByCategory(name))
            _poems.Add(p);
        // "全部" shows the full total from PoemData.All, while a category shows how many poems were
        // actually loaded into the list.
        TotalLabel.Text = name == "全部" ? $"共 {PoemData.All.Count} 首" : $"{_poems.Count} 首";
        UpdateChipStyles();
    }

    private void UpdateChipStyles()
    {
        foreach (var chip in _chips)
        {
            // A chip without a string parameter is styled as the "全部" chip.
            bool selected = (chip.CommandParameter as string ?? "全部") == _category;
            chip.BackgroundColor = selected ? Color.FromArgb("#5D4037") : Colors.White;
            chip.TextColor = selected ? Colors.White : Color.FromArgb("#5D4037");
        }
    }

    private async void OnPoemTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not Frame f || f.BindingContext is not Poem poem) return;
        // The detail page gets a copy of the current filtered list, so later chip changes that
        // clear _poems leave its browsing list intact.
        var list = _poems.ToList();
        int idx = list.IndexOf(poem);
        // A tapped card should be in the list it came from, but falling back to 0 still opens the
        // detail view at the first poem instead of failing.
        if (idx < 0) idx = 0;
        await Navigation.PushAsync(new PoemDetailPage(list, idx));
    }

    private async void OnBack(object? sender, EventArgs e) =>
        await Navigation.PopAsync();
}
