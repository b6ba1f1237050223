using System.Collections.ObjectModel;
using System.Threading.Tasks;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.ViewModels
{
    /// <summary>熊猫学习 Tab 的 ViewModel：通过内容服务加载儿歌 / 视频 / 文章分组数据。</summary>
    public class MediaHubViewModel : BaseViewModel
    {
        public ObservableCollection<KidsAudioGroup> AudioGroups { get; } = new();
        public ObservableCollection<ContentGroup> VideoGroups { get; } = new();
        public ObservableCollection<ContentGroup> ArticleGroups { get; } = new();

        private int _selectedTab;
        /// <summary>
        /// This setter notifies even when the value is unchanged, unlike the SetProperty-based
        /// ones.
        /// </summary>
        public int SelectedTab { get => _selectedTab; set { _selectedTab = value; OnPropertyChanged(); } }

        private readonly IContentService _content;
        private bool _loading;
        public bool Loading { get => _loading; set { _loading = value; OnPropertyChanged(); } }

        public MediaHubViewModel(IContentService content)
        {
            _content = content;
        }

        public async Task InitializeAsync()
        {
            // The Loading flag drops a second call made while one is in flight; it is cleared in
            // finally, so a failed load can be retried.
            if (Loading) return;
            Loading = true;
            try
            {
                // The three groups load one after another; if one fails, the earlier groups are
                // already replaced and the later ones keep their old contents.
                var audio = await _content.GetAudioGroupsAsync();
                AudioGroups.Clear();
                foreach (var g in audio) AudioGroups.Add(g);

                var videos = await _content.GetVideoGroupsAsync();
                VideoGroups.Clear();
                foreach (var v in videos) VideoGroups.Add(v);

                var articles = await _content.GetArticleGroupsAsync();
                ArticleGroups.Clear();
                foreach (var a in articles) ArticleGroups.Add(a);
            }
            finally { Loading = false; }
        }
    }
}
