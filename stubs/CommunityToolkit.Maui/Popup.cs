// Stand-in for CommunityToolkit.Maui (not served here). A Popup's content is shown as a modal
// page of the current window; CloseAsync takes it down and ends the ShowPopupAsync that opened it.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        private readonly TaskCompletionSource closed = new();
        private ContentPage? host;

        internal async Task ShowAsync(Page page)
        {
            host = new ContentPage { Content = this };
            await page.Navigation.PushModalAsync(host);
            await closed.Task;
        }

        public async Task CloseAsync()
        {
            if (host != null && host.Navigation.ModalStack.Contains(host))
                await host.Navigation.PopModalAsync();
            closed.TrySetResult();
        }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page and completes once it is closed.</summary>
        public static Task ShowPopupAsync(this Page page, Views.Popup popup) => popup.ShowAsync(page);
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>Holds the tint of an icon; there is no renderer here to paint it.</summary>
    public class IconTintColorBehavior : Behavior<Image>
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

        public Color? TintColor
        {
            get => (Color?)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
