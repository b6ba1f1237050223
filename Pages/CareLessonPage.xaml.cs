using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Pages;

public partial class CareLessonPage : ContentPage
{
    private readonly string _audience;

    public CareLessonPage(string audience = "kids")
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _audience = audience;

        // Only the exact string "parents" selects the parent set; any other value, including null
        // or a different case, falls back to the kids lessons.
        bool isParent = audience == "parents";
        TitleLabel.Text = isParent ? "👨‍👩‍👧 给家长看的" : "📚 心理小课堂";
        // This solid page colour is hidden behind the root Grid's gradient.
        BackgroundColor = isParent ? Color.FromArgb("#FAF7FF") : Color.FromArgb("#F2FAF4");

        var source = isParent ? CareCatalog.ParentLessons : CareCatalog.KidsLessons;
        LessonList.ItemsSource = source;
        CountLabel.Text = $"{source.Count} 节";
        IntroLabel.Text = isParent
            ? "这一组是写给爸爸妈妈、爷爷奶奶看的：怎么跟孩子解释外出、15 分钟电话怎么打、哪些信号需要专业帮助；也有几节讲日常怎么说话、怎么放手、怎么定目标。"
            : "这些课讲的是你心里可能遇到过、但没人跟你好好说过的事。不用一次看完，挑一节现在最想看的。";
    }

    private async void OnLessonTapped(object sender, TappedEventArgs e)
    {
        // The tap handler sits on the item Frame, so the lesson comes from that Frame's
        // BindingContext; any other sender or context is ignored.
        if (sender is not Frame frame || frame.BindingContext is not CareLesson lesson) return;
        await Navigation.PushAsync(new CareLessonDetailPage(lesson));
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();
}
