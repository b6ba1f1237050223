/*
 * A help entry with plain content properties and a bindable expand state, where IsExpanded raises
 * change notifications for itself and for the derived ExpandArrow, and Toggle flips it through
 * that same setter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 「如何使用」帮助内容条目（支持逐条展开/折叠）
/// 说明书与语音配置指南合并为同一数据源
/// </summary>
public class HelpTopic : INotifyPropertyChanged
{
    public string Id { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;   // 所属分类：操作指南 / 语音配置 / 常见问题
    public string Emoji { get; set; } = "📌";
    public string Title { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;    // 折叠时显示的简介
    public List<string> Steps { get; set; } = new();       // 展开后的步骤
    public bool IsImportant { get; set; }                  // 重要条目高亮显示
    /// <summary>
    /// Not read in this class; IsExpanded starts false no matter what this is set to.
    /// </summary>
    public bool DefaultExpanded { get; set; }              // 进入页面时是否默认展开

    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        // Raises nothing when the value is unchanged. ExpandArrow has no setter, so its change
        // must be announced here.
        set { if (_isExpanded != value) { _isExpanded = value; OnPropertyChanged(); OnPropertyChanged(nameof(ExpandArrow)); } }
    }

    public string ExpandArrow => _isExpanded ? "▲" : "▼";

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public void Toggle() => IsExpanded = !IsExpanded;
}
