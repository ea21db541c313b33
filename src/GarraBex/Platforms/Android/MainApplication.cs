/*
 * Android application class that the platform creates through the handle constructor; it builds
 * the app by calling MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Runtime;

namespace GarraBex
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
