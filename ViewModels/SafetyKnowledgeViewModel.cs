using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.ViewModels;

/// <summary>安全知识主题列表。</summary>
public class SafetyKnowledgeViewModel : BaseViewModel
{
    public ObservableCollection<SafetyTopic> Topics { get; } = new();

    public SafetyKnowledgeViewModel()
    {
        // Copies the static topic list once, when the view model is built.
        foreach (var t in SafetyKnowledgeData.Topics) Topics.Add(t);
    }
}
