/*
 * Builds the page from its XAML, then checks that MorePopup exists; when it doesn't, the exception
 * is caught at once and only its message is logged, so construction still completes.
 */
using GarraBex.MSALClient;

namespace GarraBex.Views;

public partial class MorePage : ContentPage
{
    public MorePage()
    {
        InitializeComponent();
        try
        {
            // Check if controls are initialized
            if (MorePopup == null)
            {
                throw new Exception("MorePopup is not initialized.");
            }
        }
        catch (Exception ex)
        {
            // Handle any initialization errors here
            System.Console.WriteLine("Initialization error: " + ex.Message);
        }
    }

}
