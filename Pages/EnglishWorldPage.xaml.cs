using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using KidsSafeDesktop.Helpers;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using KidsSafeDesktop.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Pages
{
    public partial class EnglishWorldPage : ContentPage
    {
        private readonly EnglishWorldViewModel _vm;
        private readonly ObservableCollection<LauncherItem> _tiles = new ObservableCollection<LauncherItem>();

        public EnglishWorldPage()
        {
            InitializeComponent();
            LearnCheckIn.Attach(this, "英语学习", "🔤", "english", 2, "在英语学习里学单词");
            NavigationPage.SetHasNavigationBar(this, false);
            _vm = new EnglishWorldViewModel();
            BindingContext = _vm;
            BuildTiles();
            GradesGrid.ItemsSource = _tiles;
        }

        private void BuildTiles()
        {
            // Cleared first so a repeated build leaves one tile per grade card rather than
            // duplicates.
            _tiles.Clear();
            foreach (EnglishGradeCard card in _vm.Grades)
            {
                // Copied into a local so each tile's Launch lambda opens its own grade.
                EnglishGrade grade = card.Grade;
                _tiles.Add(new LauncherItem
                {
                    Name = card.Title,
                    Emoji = card.Emoji,
                    Accent = Color.FromArgb(card.Color),
                    Launch = () => Nav(new EnglishStudyPage(grade))
                });
            }
        }

        private void Nav(Page page)
        {
            NavFx.Push(Navigation, page);
        }

        private void OnGradeTapped(object sender, LauncherItem item)
        {
            item.Launch?.Invoke();
        }

        private async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribes on every appearance and unsubscribes in OnDisappearing, so a page hidden
            // under another never pushes the lockout itself.
            ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;
            // A limit reached while this page was hidden raised no event here, so the current
            // state is checked directly on return.
            if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
            {
                _ = GoLockoutAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
        }

        private async void OnLimitReached(object sender, EventArgs e)
        {
            await GoLockoutAsync();
        }

        private async Task GoLockoutAsync()
        {
            // Skips the push when a LockoutPage is already on top, so the event firing and
            // OnAppearing both calling this never stacks two lockout pages.
            if (Navigation.NavigationStack.LastOrDefault() is LockoutPage)
            {
                return;
            }
            await Navigation.PushAsync(new LockoutPage());
        }
    }
}
