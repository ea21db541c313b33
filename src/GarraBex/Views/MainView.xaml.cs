/*
 * Serves as the sign-in page. On construction it initializes the MSAL public client and looks for
 * a cached account: with none, it enables the sign-in button and disables the flyout menu; with
 * one, it goes straight to the Home route. The sign-in button runs interactive sign-in with the
 * singleton's scopes before navigating Home. The other buttons open web pages externally.
 */
using GarraBex.MSALClient;

namespace GarraBex.Views
{
    public partial class MainView : ContentPage
    {
        private readonly GraphService _graphService;

        public MainView()
        {
            InitializeComponent();
            BindingContext = new MainViewModel();
            // A constructor cannot await, so the cache check keeps running after the page is
            // built.
            InitializeAndCheckUserAsync();
        }

        private async Task InitializeAndCheckUserAsync()
        {
            // The client must be initialized before the cache lookup below can use it.
            await PublicClientSingleton.Instance.MSALClientHelper.InitializePublicClientAppAsync();
            var cachedUserAccount = await PublicClientSingleton.Instance.MSALClientHelper.FetchSignedInUserFromCache();

            // Control and Shell changes go through the page's Dispatcher so they run on the UI
            // thread.
            Dispatcher.DispatchAsync(async () =>
            {
                // If the user is not cached, enable the Sign-In button
                if (cachedUserAccount == null)
                {
                    SignInButton.IsEnabled = true;
                    Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
                }
                // User is cached, navigate to the home page
                else
                {
                    // The "//" prefix makes this an absolute Shell route, which replaces the
                    // navigation stack instead of pushing onto it.
                    await Shell.Current.GoToAsync("//Home");
                }
            });
        }

        async void OnSignInClicked(object sender, EventArgs e)
        {
            await PublicClientSingleton.Instance.MSALClientHelper.SignInUserInteractivelyAsync(PublicClientSingleton.Instance.GetScopes());
            // Signed in now: the menu, disabled while nobody was, opens again.
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Flyout;
            await Shell.Current.GoToAsync("//Home");
        }

        async void OnPasswordClicked(object sender, EventArgs e)
        {
            string url = "https://passwordreset.microsoftonline.com/";
            await Launcher.Default.OpenAsync(new Uri(url));
        }

        async void OnNewUserClicked(object sender, EventArgs e)
        {
        }

        async void ContactUsClicked(object sender, EventArgs e)
        {
            string url = "https://www.northwind.example/contact.php";
            await Launcher.Default.OpenAsync(new Uri(url));
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it never leaves this page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
