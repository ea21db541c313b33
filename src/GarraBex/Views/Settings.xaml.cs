/*
 * Settings page whose password button opens an external password-reset web page through the
 * platform launcher.
 */
namespace GarraBex.Views;

public partial class Settings : ContentPage
{
    public Settings()
    {
        InitializeComponent();
    }

    private void OnPasswordClicked(object sender, EventArgs e)
    {
        string url = "https://passwordreset.microsoftonline.com/";
        Launcher.Default.OpenAsync(new Uri(url));
    }
}
