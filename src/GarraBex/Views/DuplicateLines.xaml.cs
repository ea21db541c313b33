using CommunityToolkit.Maui.Views;

namespace GarraBex.Views;

public partial class DuplicateLines : Popup
{
    /// <summary>
    /// Triggered after the lines have been duplicated.
    /// </summary>
    public event EventHandler? LinesDuplicated;

	public DuplicateLines()
	{
		InitializeComponent();
	}

	private async void DuplicateLines_Popup_Clicked(object sender, EventArgs e)
	{

        try
        {
            // Set before LinesDuplicated fires so the parent's handler reads the new room.
            AppData.Instance._NextRoom = NextRoom.Text;

            // Notify the parent page that lines have been duplicated
            LinesDuplicated?.Invoke(this, EventArgs.Empty);

            NextRoom.Text = string.Empty;
            await CloseAsync();
        }
        catch (Exception ex)
        {
            // Handler exceptions also land here; the popup then stays open.
            ErrorLabel.Text =  $"Error during duplication: {ex.Message}" ;
        }
    }

    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        CloseAsync();
    }

}
