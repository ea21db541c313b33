namespace GarraBex
{
    public static class MauiProgram
    {
        /// <summary>
        /// Builds the app. A host (the phone it runs on) may add its own services before Build.
        /// </summary>
        public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? configureHost = null)
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();
            builder.Services.AddSingleton<HttpClient>();
            builder.Services.AddSingleton<ILocalStorageService, LocalStorageService>();
            configureHost?.Invoke(builder);

            var app = builder.Build();
            App.SetServiceProvider(app.Services);
            return app;
        }
    }
}
