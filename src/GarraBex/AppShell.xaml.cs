/*
 * Sets up the app's Shell: the XAML builds its items first, then each of four page types gets a
 * route named after the type, so navigating by that name creates a fresh page.
 */
using GarraBex.Views;

namespace GarraBex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            // Pages pushed by relative GoToAsync.
            Routing.RegisterRoute(nameof(AddProject), typeof(AddProject));
            Routing.RegisterRoute(nameof(GetProjectPopup), typeof(GetProjectPopup));
            Routing.RegisterRoute(nameof(ProjectDetailPage), typeof(ProjectDetailPage));
            Routing.RegisterRoute(nameof(Settings), typeof(Settings));
        }
    }
}
