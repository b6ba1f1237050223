using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;

namespace KidsSafeDesktop.Pages;

public partial class SafetyKnowledgeDetailPage : ContentPage
{
    private readonly SafetyTopic _topic;
    public SafetyKnowledgeDetailPage(SafetyTopic topic)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _topic = topic;

        IconLabel.Text      = topic.Emoji;
        TitleLabel.Text     = topic.Title;

        foreach (var tip in topic.Tips)
        {
            var frame = new Frame
            {
                CornerRadius = 18,
                Padding      = new Thickness(16, 14),
                HasShadow    = false,
                BackgroundColor = Color.FromArgb("#FFFFFF"),
                BorderColor = Color.FromArgb(topic.Color)
            };
            var row = new HorizontalStackLayout { Spacing = 14, VerticalOptions = LayoutOptions.Center };
            row.Children.Add(new Label { Text = tip.Emoji, FontSize = 36, VerticalOptions = LayoutOptions.Center });
            row.Children.Add(new Label
            {
                Text = tip.Text,
                FontSize = 18,
                TextColor = Color.FromArgb("#37474F"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Fill
            });
            frame.Content = row;
            TipsPanel.Children.Add(frame);
        }
    }

    private async void OnBack(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed on appearing and removed on disappearing, so only the visible page reacts to
        // the limit and a popped page is not kept alive by the service.
        ServiceProvider.Get<IScreenTimeService>().LimitReached += OnLimitReached;

        // A child already locked out is sent on at once rather than waiting for the next limit
        // event.
        if (ServiceProvider.Get<IScreenTimeService>().IsLockedOut)
        {
            GoLockoutAsync();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ServiceProvider.Get<IScreenTimeService>().LimitReached -= OnLimitReached;
    }

    private async void OnLimitReached(object? sender, EventArgs e)
    {
        await GoLockoutAsync();
    }

    private async Task GoLockoutAsync()
    {
        // Skips the push when a lockout page is already on top, so a limit event that fires while
        // the page is showing, or a repeat lockout check, does not stack a second lock screen.
        if (Navigation.NavigationStack.LastOrDefault() is LockoutPage) return;
        await Navigation.PushAsync(new LockoutPage());
    }
}
