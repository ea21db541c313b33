/*
 * Starts the app in one window hosting AppShell and keeps a process-wide service provider that is
 * set from outside; at start it routes to Home when a token comes back silently, otherwise to
 * MainView.
 */
namespace GarraBex
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until SetServiceProvider assigns it.
        /// </summary>
        public static IServiceProvider Services { get; private set; }
        public App()
        {
            InitializeComponent();
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            return new Window(new AppShell());
        }

        public static void SetServiceProvider(IServiceProvider serviceProvider)
        {
            Services = serviceProvider;
        }

        /// <summary>
        /// Any exception from token acquisition or navigation, including the Home route, lands in
        /// the catch, so startup still ends on MainView.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                string result = await MSALClient.PublicClientSingleton.Instance.AcquireTokenSilentAsync();
                if (!string.IsNullOrEmpty(result))
                {
                    await Shell.Current.GoToAsync("//Home");
                    return;
                }
                await Shell.Current.GoToAsync("//MainView");

            }
            catch
            {
                await Shell.Current.GoToAsync("//MainView");
            }
        }
    }
}
