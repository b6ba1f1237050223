namespace KidsSafeDesktop.Tests;

public class StartTests
{
    [Fact]
    public void FirstRunGoesThroughConsentAndOnboardingToHome()
    {
        using var s = AppSession.AtHome();
        Assert.Contains("小星星", s.Screen);
    }
}
