using System.Collections.ObjectModel;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>趣味数学儿歌。</summary>
    public class MathRhymesViewModel : BaseViewModel
    {
        public ObservableCollection<RhymeTopic> Topics { get; } = new();
        public MathRhymesViewModel()
        {
            // Copies the static rhyme topics once, when the view model is built.
            foreach (var t in MathRhymeData.Topics) Topics.Add(t);
        }
    }
}
