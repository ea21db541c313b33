namespace GarraBex.Views;

using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class CameraPopup : Popup
{
    private sealed class PhotoItemTemplate {
        private readonly CameraPopup root;

        public PhotoItemTemplate(CameraPopup root) {
            this.root = root;
        }

        internal object LoadDataTemplate() {
            var grid = new Grid();
            grid.Padding = new Thickness(5);

            // The group and state names must match the ones MAUI's item selection looks for, or
            // the selected tile never turns transparent.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter {
                Property = VisualElement.BackgroundColorProperty,
                Value = Colors.Transparent });
            commonStates.States.Add(selectedState);
            VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

            var stack = new VerticalStackLayout();
            stack.Spacing = 6;
            stack.HorizontalOptions = LayoutOptions.Center;
            stack.VerticalOptions = LayoutOptions.Center;

            var image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
            image.WidthRequest = 200;
            image.HeightRequest = 200;
            stack.Children.Add(image);

            var checkBox = new CheckBox();
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkBox.VerticalOptions = LayoutOptions.Center;
            stack.Children.Add(checkBox);

            var deleteButton = new Button();
            deleteButton.Text = "Delete";
            deleteButton.Clicked += root.OnDeleteImageClicked;
            // Binding "." makes the CommandParameter the tile's whole photo item, so the Clicked
            // handler can tell from the sending button which photo to delete.
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteButton.WidthRequest = 90;
            deleteButton.VerticalOptions = LayoutOptions.End;
            deleteButton.HorizontalOptions = LayoutOptions.End;
            // Both theme arguments use one key, so the colour stays the same in light and dark
            // mode.
            deleteButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindColor("CYRERIODarkGreen"), FindColor("CYRERIODarkGreen"));
            deleteButton.SetAppThemeColor(Button.TextColorProperty, FindColor("LightThemeColor"), FindColor("LightThemeColor"));
            stack.Children.Add(deleteButton);

            grid.Children.Add(stack);
            return grid;
        }

        /// <summary>
        /// Yields null when there is no current application, the key is absent, or the resource is
        /// not a Color; no exception is raised.
        /// </summary>
        private static Color FindColor(string key) {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
                return color;
            return null!;
        }
    }
}
