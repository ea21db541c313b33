/*
 * Defines a Community Toolkit popup whose content is a single greeting label.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

public class MyPopup : Popup
{
    public MyPopup()
    {
        Content = new VerticalStackLayout
        {
            Children = { new Label { Text = "Hello, World!" } }
        };
    }
}
