/*
 * A popup that collects photos from the camera or gallery into an observable list shown as tiles,
 * lets the user tick or delete them, and on save resizes the ticked ones and posts them together
 * in one request. The constructor takes two callbacks: the resize function, called once per ticked
 * photo with fixed arguments, and a completion callback that runs only after a successful upload
 * has closed the popup. The count label follows the list through its change event, and each tile's
 * delete button is wired back to this popup's handler.
 */
using CommunityToolkit.Maui.Views;
using GarraBex.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using ImageItem = GarraBex.Views.ProjectDetailPage.ImageItem;

namespace GarraBex.Views;

/// <summary>
/// Photos for the current line (AppData._appraisalID): taken with the camera or picked from the
/// gallery, then resized and uploaded together.
/// </summary>
public partial class CameraPopup : Popup
{
    private readonly Func<Stream, int, int, int, Task<Stream>> _resizeImage;
    private readonly Func<Task> _imagesSaved;
    private readonly HttpClient _httpClient = new HttpClient();
    private ImageItem _selectedImageItem;

    public CameraPopup(Func<Stream, int, int, int, Task<Stream>> resizeImage, Func<Task> imagesSaved)
    {
        InitializeComponent();
        _resizeImage = resizeImage;
        _imagesSaved = imagesSaved;
        // Each photo is shown as PhotoItemTemplate's tile.
        ImagesCollectionView.ItemTemplate = new DataTemplate(new PhotoItemTemplate(this).LoadDataTemplate);
        // ImageCountDisplay is computed and raises no change notice of its own, so without this
        // handler the count label would keep showing its first value.
        ImageItems.CollectionChanged += (_, _) => OnPropertyChanged(nameof(ImageCountDisplay));
        // Bindings on the popup resolve against its own properties, such as ImageItems and
        // ImageCountDisplay.
        BindingContext = this;
    }

    public ObservableCollection<ImageItem> ImageItems { get; } = new ObservableCollection<ImageItem>();

    public ImageItem SelectedImageItem
    {
        get => _selectedImageItem;
        set
        {
            _selectedImageItem = value;
            OnPropertyChanged();
        }
    }

    public string ImageCountDisplay => $"{ImageItems.Count} image(s)";

    private void AddImage(FileResult photo) =>
        ImageItems.Add(new ImageItem { ImageSource = ImageSource.FromFile(photo.FullPath), LocalPath = photo.FullPath });

    private async void OnCaptureImageClicked(object sender, EventArgs e)
    {
        var photo = await MediaPicker.Default.CapturePhotoAsync();
        // A null result adds nothing to the list.
        if (photo != null)
            AddImage(photo);
    }

    private async void OnPickImageClicked(object sender, EventArgs e)
    {
        // There is no duplicate check, so picking the same photo twice gives two tiles and two
        // uploads.
        foreach (var photo in await MediaPicker.Default.PickPhotosAsync())
            AddImage(photo);
    }

    private void OnDeleteImageClicked(object sender, EventArgs e)
    {
        // The tile template binds CommandParameter to the whole item, so this match yields the
        // tile's ImageItem; any other sender is ignored.
        if (sender is Button { CommandParameter: ImageItem item })
            ImageItems.Remove(item);
    }

    /// <summary>Resizes each selected photo and uploads them for the line; a refused upload keeps the popup open.</summary>
    private async void OnSaveImagesClicked(object sender, EventArgs e)
    {
        try
        {
            // All attachments travel in one AppraisalLine, whose id is read from the shared
            // AppData when Save is pressed.
            var line = new AppraisalLine { AppraisalLineId = AppData.Instance._appraisalID };
            // Only ticked items are sent; if none are ticked, the loop adds nothing and the
            // request is still posted.
            foreach (var item in ImageItems.Where(i => i.IsSelected))
            {
                using var file = File.OpenRead(item.LocalPath);
                using var resized = await _resizeImage(file, 1600, 1600, 85);
                // The resized stream is copied into memory so its bytes can be stored on the
                // attachment; each using disposes its stream at the end of the iteration.
                using var bytes = new MemoryStream();
                await resized.CopyToAsync(bytes);
                // Only the file name is kept, so a path ending in /cache/IMG_1.jpg is sent as
                // IMG_1.jpg.
                line.AppraisalAttachments.Add(new AppraisalAttachment { AppraisalLineId = line.AppraisalLineId, FileName = System.IO.Path.GetFileName(item.LocalPath), Data = bytes.ToArray() });
            }
            var response = await _httpClient.PostAsJsonAsync(AppData.ImageUpdateEndpoint, line);
            // On a refused upload, the server's reply is shown and the photos stay in the list, so
            // Save can be pressed again.
            if (!response.IsSuccessStatusCode)
            {
                await Application.Current.MainPage.DisplayAlert("Error", $"Upload failed: {await response.Content.ReadAsStringAsync()}", "OK");
                return;
            }
            // The popup closes before the completion callback runs.
            await CloseAsync();
            await _imagesSaved();
        }
        catch (Exception ex)
        {
            // Any exception from reading, resizing or posting is shown here, and the popup stays
            // open.
            await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
        }
    }

    private void OnCloseButtonClicked(object sender, EventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// This async void wrapper lets synchronous event handlers start the close without awaiting it.
    /// </summary>
    private async void ClosePopup()
    {
        await CloseAsync();
    }

    // Handles tap gesture on the background
    private void OnBackgroundTapped(object sender, TappedEventArgs e)
    {
        ClosePopup(); // Close the popup when the background is tapped
    }

    /// <summary>
    /// Builds each tile in code as a grid that holds the image, a checkbox and a delete button.
    /// </summary>
    private sealed class PhotoItemTemplate {
        private readonly CameraPopup root;

        public PhotoItemTemplate(CameraPopup root) {
            this.root = root;
        }

        internal object LoadDataTemplate() {
            var grid = new Grid();
            grid.Padding = new Thickness(5);

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            // A Selected state with a transparent background keeps CollectionView selection from
            // tinting the tile.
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
            // This flag, not the CollectionView's selection, decides whether the photo is
            // uploaded.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkBox.VerticalOptions = LayoutOptions.Center;
            stack.Children.Add(checkBox);

            var deleteButton = new Button();
            deleteButton.Text = "Delete";
            deleteButton.Clicked += root.OnDeleteImageClicked;
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteButton.WidthRequest = 90;
            deleteButton.VerticalOptions = LayoutOptions.End;
            deleteButton.HorizontalOptions = LayoutOptions.End;
            deleteButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindColor("CYRERIODarkGreen"), FindColor("CYRERIODarkGreen"));
            deleteButton.SetAppThemeColor(Button.TextColorProperty, FindColor("LightThemeColor"), FindColor("LightThemeColor"));
            stack.Children.Add(deleteButton);

            grid.Children.Add(stack);
            return grid;
        }

        private static Color FindColor(string key) {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
                return color;
            // A missing application or key, or a value that is not a Color, gives null.
            return null!;
        }
    }
}
