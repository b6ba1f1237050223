namespace KidsSafeDesktop.ViewModels;

using System.Collections.ObjectModel;
using System.Linq;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Helpers;

/// <summary>人体百科页的数据逻辑。</summary>
public class BodyEncyclopediaViewModel : BaseViewModel
{
    private string _selectedCategory = "全部";
    private BodyPart? _selectedPart;

    /// <summary>当前分类下的部位列表。</summary>
    public ObservableCollection<BodyPart> Parts { get; } = new();

    /// <summary>分类选项。</summary>
    public ObservableCollection<string> Categories { get; }

    /// <summary>当前选中的分类。</summary>
    public string SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            // Reapplying the category only on a real change avoids clearing the list and selection
            // when the same value is set again.
            if (!SetProperty(ref _selectedCategory, value))
            {
                return;
            }

            ApplyCategory(value);
        }
    }

    /// <summary>当前选中的部位（可为空）。</summary>
    public BodyPart? SelectedPart
    {
        get => _selectedPart;
        set
        {
            if (SetProperty(ref _selectedPart, value))
            {
                OnPropertyChanged(nameof(HasSelection));
            }
        }
    }

    /// <summary>是否有选中部位（用于显示描述卡片）。</summary>
    public bool HasSelection => _selectedPart != null;

    public BodyEncyclopediaViewModel()
    {
        Categories = new ObservableCollection<string>(BodyData.Categories);
        // The field already holds "全部", so this set is a no-op; the explicit ApplyCategory below
        // is what fills Parts initially.
        SelectedCategory = "全部";
        ApplyCategory("全部");
    }

    private void ApplyCategory(string category)
    {
        // "全部" shows every part; any other value filters by exact category match and may yield an
        // empty list.
        var source = category == "全部" ? BodyData.Parts : BodyData.Parts.Where(p => p.Category == category).ToList();
        Parts.Clear();
        foreach (BodyPart p in source)
        {
            Parts.Add(p);
        }

        // Changing category always clears the selection, so the description card never shows a
        // part outside the list.
        SelectedPart = null;
    }

    /// <summary>选取某部位并朗读。</summary>
    public void SelectPart(BodyPart part)
    {
        SelectedPart = part;
        Tts.SpeakAsync(part.Name, "zh");
    }

    /// <summary>朗读当前选中部位。</summary>
    public void SpeakCurrent() => Tts.SpeakAsync(_selectedPart?.Name ?? string.Empty, "zh");
}
