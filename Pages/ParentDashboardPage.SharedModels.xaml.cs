using KidsSafeShared.Models;

namespace KidsSafeDesktop.Pages;

public partial class ParentDashboardPage : ContentPage
{
}
