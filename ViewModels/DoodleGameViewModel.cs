namespace KidsSafeDesktop.ViewModels;

using System.Collections.ObjectModel;

/// <summary>涂鸦颜色项。</summary>
public class DoodleColorItem : BaseViewModel
{
    public string Hex { get; }
    public string Name { get; }
    public DoodleColorItem(string hex, string name) { Hex = hex; Name = name; }
}

/// <summary>涂鸦小画板玩法（状态 / 命令）；笔迹由 View 维护。</summary>
public class DoodleGameViewModel : BaseViewModel
{
    /// <summary>
    /// Colors are hex strings the View turns into pen colors; the default matches the first palette
    /// item.
    /// </summary>
    private string _selectedColor = "#E53935";
    /// <summary>
    /// This initial 10 is not in BrushSizes; the constructor replaces it with 12.
    /// </summary>
    private int _selectedBrush = 10;
    private bool _isEraser;

    /// <summary>颜色选项。</summary>
    public ObservableCollection<DoodleColorItem> Colors { get; } = new();

    /// <summary>笔刷大小选项。</summary>
    public ObservableCollection<int> BrushSizes { get; } = new();

    /// <summary>当前画笔颜色。</summary>
    public string SelectedColor { get => _selectedColor; set => SetProperty(ref _selectedColor, value); }

    /// <summary>当前笔刷大小。</summary>
    public int SelectedBrush { get => _selectedBrush; set => SetProperty(ref _selectedBrush, value); }

    /// <summary>是否为橡皮擦。</summary>
    public bool IsEraser { get => _isEraser; set { if (SetProperty(ref _isEraser, value)) OnPropertyChanged(nameof(NotEraser)); } }

    /// <summary>非橡皮。</summary>
    public bool NotEraser => !_isEraser;

    public DoodleGameViewModel()
    {
        Colors.Add(new DoodleColorItem("#E53935", "红"));
        Colors.Add(new DoodleColorItem("#FB8C00", "橙"));
        Colors.Add(new DoodleColorItem("#FDD835", "黄"));
        Colors.Add(new DoodleColorItem("#43A047", "绿"));
        Colors.Add(new DoodleColorItem("#1E88E5", "蓝"));
        Colors.Add(new DoodleColorItem("#8E24AA", "紫"));
        Colors.Add(new DoodleColorItem("#EC407A", "粉"));
        Colors.Add(new DoodleColorItem("#6D4C41", "棕"));
        Colors.Add(new DoodleColorItem("#212121", "黑"));
        Colors.Add(new DoodleColorItem("#FFFFFF", "白"));
        BrushSizes.Add(6);
        BrushSizes.Add(12);
        BrushSizes.Add(22);
        BrushSizes.Add(36);
        // Set through the property so listeners see the change to a size that exists in the list.
        SelectedBrush = 12;
    }

    /// <summary>选择颜色。</summary>
    public void SelectColor(string hex) => SelectedColor = hex;

    /// <summary>选择笔刷大小。</summary>
    public void SelectBrush(int size) => SelectedBrush = size;

    /// <summary>切换橡皮。</summary>
    public void ToggleEraser() => IsEraser = !IsEraser;
}
