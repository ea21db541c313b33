using CommunityToolkit.Maui.Media;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using GarraBex.Helpers;
using GarraBex.Services;
using GarraBex.ViewModels;

namespace GarraBex.Views;

public partial class CameraPopup : Popup
{
    // Handles tap gesture on the background
    private void OnBackgroundTapped(object sender, TappedEventArgs e)
    {
        // Wired to the translucent BoxView behind the popup content; sender and event arguments
        // are ignored.
        ClosePopup(); // Close the popup when the background is tapped
    }
}
