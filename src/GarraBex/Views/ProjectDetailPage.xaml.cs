/*
 * Loads one project by the id that navigation supplies, shows its appraisal lines in a grid and a
 * list, and lets the user add, edit and copy lines and edit the project. Setting the id starts
 * LoadData, which fills the page from the project view model and rebinds the grid, the lines list
 * and the room list. The four Data Entry combo boxes are sent to the line service as a new line
 * (POST) or as the tapped line (PUT); after either, field values the user has locked are captured,
 * the project is reloaded, and the locked values are put back while the other fields are cleared.
 * Other handlers copy one room's lines into another room, open a photo popup with a resizer that
 * turns images upright by their EXIF orientation and re-encodes them as JPEG, and save the project
 * itself. The project id, the chosen line id, the next room and the lock settings are shared
 * through AppData.Instance.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GarraBex.Models;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using GarraBex.Views;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using Controls = Telerik.Maui.Controls;
using Microsoft.Maui.Dispatching;
using AppraisalLine = GarraBex.Models.AppraisalLine;
using AppraisalAttachment = GarraBex.Models.AppraisalAttachment;
using InventoryProject = GarraBex.Models.Project;

namespace GarraBex.Views
{
    [QueryProperty(nameof(ProjectIdQuery), "projectId")]
    [QueryProperty(nameof(ModeQuery), "mode")]
    public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
    {
        private sealed partial class hb
        {
            public hb()
            {
            }
        }

        private sealed partial class hd
        {
        }

        private sealed partial class hf
        {
        }

        /// <summary>
        /// One client serves every request of the page and is also handed to both view models and
        /// to the project edit popup.
        /// </summary>
        private readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Created in the constructor with the shared client; LoadData reads its Project after each
        /// load, and its ManufacturerVM feeds the manufacturer combo.
        /// </summary>
        private readonly ProjectViewModel _projectViewModel;
        private readonly AssetPrimaryListViewModel _assetViewModel = new AssetPrimaryListViewModel();
        /// <summary>
        /// Room names for the room combo; the page only ever adds to it, so a room stays listed
        /// after its last line is gone.
        /// </summary>
        private readonly ObservableCollection<string> _rooms = new ObservableCollection<string>();
        /// <summary>
        /// Raw query text; LoadData returns early unless it parses as an int.
        /// </summary>
        private string _projectIdQuery;
        private InventoryProject _project;
        private AppraisalLine _currentAppraisalLine;
        private bool _isBusyAdding;
        private bool _isEditingProject;
        // True while the Data Entry fields hold a tapped line, so Save updates it instead of adding one.
        private bool _isEditMode;
        private bool _suppressNextComboDropDown;
        /// <summary>
        /// Set to true by every RefreshLinesBindings, so an unlocked room field is emptied after
        /// every load, not just the first.
        /// </summary>
        private bool _firstDataEntryLoad;
        private bool _allowLockContent;

        /// <summary>
        /// InitializeComponent must run first so the named controls exist before their ItemsSource
        /// is set; BindingContext is the page itself, so bindings resolve against its properties.
        /// </summary>
        public ProjectDetailPage()
        {
            InitializeComponent();
            _projectViewModel = new ProjectViewModel(httpClient, AppData.ProjectServiceEndpoint);
            BindingContext = this;
            RoomComboBox.ItemsSource = _rooms;
            DescriptionComboBox.ItemsSource = _assetViewModel.Assets;
            ManufacturerComboBox.ItemsSource = _projectViewModel.ManufacturerVM.Manufacturers;
            // Not awaited, because a constructor cannot await; the asset and manufacturer loads
            // run while the page is already showing.
            _ = _assetViewModel.LoadAssetsAsync(httpClient);
            _ = _projectViewModel.ManufacturerVM.LoadManufacturersAsync(httpClient);
        }

        /// <summary>Set by navigation; the project of that id is loaded.</summary>
        public string ProjectIdQuery
        {
            get => _projectIdQuery;
            // Every assignment, the same id included, starts a reload that the setter cannot
            // await.
            set
            {
                _projectIdQuery = value;
                _ = LoadData();
            }
        }

        /// <summary>"resale" or "inventory", from the project's type.</summary>
        public string ModeQuery { get; set; }

        /// <summary>
        /// Notifies without comparing, so each load refreshes bindings even when the same object
        /// comes back.
        /// </summary>
        public InventoryProject Project
        {
            get => _project;
            set
            {
                _project = value;
                OnPropertyChanged();
            }
        }

        public AppraisalLine CurrentAppraisalLine
        {
            get => _currentAppraisalLine;
            set
            {
                _currentAppraisalLine = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusyAdding
        {
            get => _isBusyAdding;
            set
            {
                _isBusyAdding = value;
                OnPropertyChanged();
            }
        }

        private async Task LoadData()
        {
            // A missing or non-numeric id, e.g. null or "abc", ends the load silently and leaves
            // the page as it was.
            if (!int.TryParse(ProjectIdQuery, out var projectId))
                return;
            // Stored before the load, so the shared id changes even when loading then fails.
            AppData.Instance._ProjectID = projectId;
            try
            {
                await _projectViewModel.LoadProjectById(projectId);
            }
            catch (Exception ex)
            {
                // The page then shows nothing of an earlier load.
                await DisplayAlert("Error", $"Unable to load project {projectId}: {ex.Message}", "OK");
            }
            var project = _projectViewModel.Project;
            // Name is overwritten with FullName, so the name field and the required-name check in
            // SaveProjectAsync both see the full name.
            if (project?.Contact != null)
                project.Contact.Name = project.Contact.FullName;
            Project = project;
            // The line being edited is re-found in the reloaded project: photos go to it (to none,
            // 0, when no line of this project is chosen) and the Data Entry fields show it again.
            var current = project?.AppraisalLines?.FirstOrDefault(l => l.AppraisalLineId == CurrentAppraisalLine?.AppraisalLineId);
            if (current != null)
                CurrentAppraisalLine = current;
            AppData.Instance._appraisalID = current?.AppraisalLineId ?? 0;
            // Order matters: RefreshLinesBindings empties the unlocked room and description
            // fields, and only afterwards does PopulateDataEntryFieldsFromCurrentLine refill them
            // in edit mode.
            RefreshLinesBindings();
            PopulateDataEntryFieldsFromCurrentLine();
        }

        /// <summary>The list's own spelling of a status, matched ignoring case; "Open" for any other.</summary>
        private static string NormalizeStatus(string status) =>
            _validStatuses.FirstOrDefault(s => string.Equals(s, status?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? "Open";

        /// <summary>
        /// A new array on each access; ModelEntry is a RadComboBox as well, so one loop covers all
        /// four fields.
        /// </summary>
        private RadComboBox[] DataEntryFields => new[] { RoomComboBox, DescriptionComboBox, ManufacturerComboBox, ModelEntry };

        private void CloseActiveDropDowns()
        {
            foreach (var field in DataEntryFields)
                field.IsDropDownOpen = false;
        }

        private void UnfocusAllInputs()
        {
            foreach (var field in DataEntryFields)
                field.Unfocus();
        }

        /// <summary>Shows the value in a field, selecting the list item of that name when there is one.</summary>
        private static void SetFieldValue(RadComboBox field, string value)
        {
            // Names come from AssetPrimary.Name, Manufacturer.Name, or ToString for plain strings
            // such as rooms, compared exactly, so "sofa" does not select "Sofa". Text is set last,
            // so the value is shown even when no item matched; null or empty clears the selection.
            field.SelectedItem = string.IsNullOrEmpty(value) ? null : field.ItemsSource?.Cast<object>().FirstOrDefault(item =>
                (item is AssetPrimary asset ? asset.Name : item is Manufacturer manufacturer ? manufacturer.Name : item?.ToString()) == value);
            field.Text = value ?? string.Empty;
        }

        /// <summary>
        /// Runs before a reload, whose RefreshLinesBindings clears fields; the kept values live in
        /// the shared lock store and come back through ApplyLockedFieldValues.
        /// </summary>
        private void CaptureLockedFieldValues()
        {
            var locks = AppData.Instance.DataEntryLocks;
            if (locks.RoomLocked) locks.Room = RoomComboBox.Text;
            if (locks.DescriptionLocked) locks.Description = DescriptionComboBox.Text;
            if (locks.ManufacturerLocked) locks.Manufacturer = ManufacturerComboBox.Text;
            if (locks.ModelLocked) locks.Model = ModelEntry.Text;
        }

        /// <summary>Locked fields get their kept values back; with clearUnlocked the others are emptied for the next line.</summary>
        private void ApplyLockedFieldValues(bool clearUnlocked)
        {
            var locks = AppData.Instance.DataEntryLocks;
            // Example: room locked as "Kitchen", description unlocked; with clearUnlocked true the
            // room shows "Kitchen" and the description is emptied, and with false the description
            // is left untouched.
            if (locks.RoomLocked || clearUnlocked) SetFieldValue(RoomComboBox, locks.RoomLocked ? locks.Room : string.Empty);
            if (locks.DescriptionLocked || clearUnlocked) SetFieldValue(DescriptionComboBox, locks.DescriptionLocked ? locks.Description : string.Empty);
            if (locks.ManufacturerLocked || clearUnlocked) SetFieldValue(ManufacturerComboBox, locks.ManufacturerLocked ? locks.Manufacturer : string.Empty);
            if (locks.ModelLocked || clearUnlocked) SetFieldValue(ModelEntry, locks.ModelLocked ? locks.Model : string.Empty);
        }

        /// <summary>A locked combo left without text shows its kept value again.</summary>
        private void ReapplyLockedComboText()
        {
            var locks = AppData.Instance.DataEntryLocks;
            // Only these two combos are refilled here; room and model are not.
            if (locks.DescriptionLocked && string.IsNullOrEmpty(DescriptionComboBox.Text)) DescriptionComboBox.Text = locks.Description;
            if (locks.ManufacturerLocked && string.IsNullOrEmpty(ManufacturerComboBox.Text)) ManufacturerComboBox.Text = locks.Manufacturer;
        }

        private void PopulateDataEntryFieldsFromCurrentLine()
        {
            // Outside edit mode it does nothing, so after a save the fields keep their locked
            // values or blanks.
            if (!_isEditMode || CurrentAppraisalLine == null)
                return;
            SetFieldValue(RoomComboBox, CurrentAppraisalLine.Location);
            SetFieldValue(DescriptionComboBox, CurrentAppraisalLine.Description);
            SetFieldValue(ManufacturerComboBox, CurrentAppraisalLine.Manufacturer);
            SetFieldValue(ModelEntry, CurrentAppraisalLine.Model);
        }

        /// <summary>
        /// Example: 5 lines give 40 × 6 = 240; with no project or no lines the grid is 40, the
        /// header alone.
        /// </summary>
        private void UpdateUnifiedScrollDataGridHeight()
        {
            // The grid scrolls with the list below it, so it is as tall as its rows and header.
            dataGrid.HeightRequest = 40 * ((Project?.AppraisalLines?.Count ?? 0) + 1);
        }

        /// <summary>Adds each room of the project's lines that the rooms list does not hold yet.</summary>
        private void InitializeRoomsIfNeeded()
        {
            // Null and blank locations are skipped; the check is case-sensitive, so "Kitchen" and
            // "kitchen" are both added, in order of first appearance.
            foreach (var room in Project?.AppraisalLines?.Select(l => l.Location) ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(room) && !_rooms.Contains(room))
                    _rooms.Add(room);
            }
        }

        private void ClearLocationFieldsForFirstDataEntry()
        {
            // Because the flag is set just before this call on each load, an unlocked room field
            // is emptied every time.
            if (_firstDataEntryLoad && !AppData.Instance.DataEntryLocks.RoomLocked)
                SetFieldValue(RoomComboBox, string.Empty);
        }

        private void ClearDescriptionSelectionIfNotLocked()
        {
            // Unless locked, the description is emptied after each load, including the reload that
            // follows a save.
            if (!AppData.Instance.DataEntryLocks.DescriptionLocked)
                SetFieldValue(DescriptionComboBox, string.Empty);
        }

        /// <summary>Sends the Data Entry fields as a new line (POST) or as the tapped line (PUT).</summary>
        private async void SaveLine_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Edit mode alone is not enough: a tapped line whose id is 0 or less is sent as a
                // new line with POST.
                var editing = _isEditMode && CurrentAppraisalLine?.AppraisalLineId > 0;
                // Text is trimmed, so whitespace-only input is sent as an empty string and null
                // text stays null; an edited line keeps its attachments, and a new one starts with
                // an empty list. A null Project throws here, and the catch below shows the
                // message.
                var line = new AppraisalLine
                {
                    AppraisalLineId = editing ? CurrentAppraisalLine.AppraisalLineId : 0,
                    ProjectId = Project.ProjectId,
                    Location = RoomComboBox.Text?.Trim(),
                    Description = DescriptionComboBox.Text?.Trim(),
                    Manufacturer = ManufacturerComboBox.Text?.Trim(),
                    Model = ModelEntry.Text?.Trim(),
                    AppraisalAttachments = editing ? CurrentAppraisalLine.AppraisalAttachments : new List<AppraisalAttachment>()
                };
                var response = editing
                    ? await httpClient.PutAsJsonAsync(AppData.LineServiceEndpoint, line)
                    : await httpClient.PostAsJsonAsync(AppData.LineServiceEndpoint, line);
                // On failure the status and body are shown and edit mode stays on, so the same
                // line can be saved again.
                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Error", $"Save failed: {response.StatusCode}\n{await response.Content.ReadAsStringAsync()}", "OK");
                    return;
                }
                // A response body of "null" gives null: OnExistingLineUpdated then stops early,
                // and OnLineSaved keeps the previous current line.
                var saved = await response.Content.ReadFromJsonAsync<AppraisalLine>();
                // Cleared before the handlers run, so their PopulateDataEntryFieldsFromCurrentLine
                // does nothing and the fields keep the locked values or blanks.
                _isEditMode = false;
                // Both handlers are async void and not awaited, so this method returns before
                // their reload ends, and their errors never reach the catch below.
                if (editing)
                    OnExistingLineUpdated(saved);
                else
                    OnLineSaved(saved);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void DuplicateRoom_Clicked(object sender, EventArgs e)
        {
            // A new popup is created and subscribed on each click, so each popup has exactly one
            // handler.
            var popup = new DuplicateLines();
            popup.LinesDuplicated += OnLinesDuplicated;
            await this.ShowPopupAsync(popup);
        }

        /// <summary>An empty next room throws, so the popup shows the error and stays open.</summary>
        private void OnLinesDuplicated(object sender, EventArgs e)
        {
            // The target room comes from shared app data, not from the event arguments; trimming
            // turns "  " into an empty string, which counts as missing.
            var nextRoom = AppData.Instance._NextRoom?.Trim();
            if (string.IsNullOrEmpty(nextRoom))
                throw new InvalidOperationException("Enter the room to copy the lines into.");
            // The source room is the room field's trimmed text. The copy is not awaited, so the
            // popup's handler returns at once.
            _ = DuplicateRoomAsync(RoomComboBox.Text?.Trim(), nextRoom);
        }

        /// <summary>Copies every line of the room into the next room, one POST each, then reloads.</summary>
        private async Task DuplicateRoomAsync(string room, string nextRoom)
        {
            try
            {
                // ToList snapshots the matching lines before any POST. Location must equal the
                // room exactly, so "Kitchen" does not match "kitchen". Copies carry no id and no
                // attachments. The first failed POST stops the loop: copies already posted stay,
                // but the reload below is skipped.
                foreach (var line in Project.AppraisalLines.Where(l => l.Location == room).ToList())
                {
                    var copy = new AppraisalLine { ProjectId = line.ProjectId, Location = nextRoom, Description = line.Description, Manufacturer = line.Manufacturer, Model = line.Model };
                    (await httpClient.PostAsJsonAsync(AppData.LineServiceEndpoint, copy)).EnsureSuccessStatusCode();
                }
                // The reload is awaited, so the new room's lines show only after every POST has
                // succeeded.
                await LoadData();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>Opens the photos of the current line; after an upload the page reloads to list them.</summary>
        private async void Images_Clicked(object sender, EventArgs e)
        {
            // The popup receives the resizer and LoadData as callbacks; the page calls neither of
            // them itself.
            await this.ShowPopupAsync(new CameraPopup(ResizeAndCompressImageAsync, LoadData));
        }

        /// <summary>
        /// The result is always a new stream at position 0. If the bytes cannot be decoded, it
        /// holds the original bytes unchanged. The input stream is read to its end but not disposed
        /// here.
        /// </summary>
        private async Task<Stream> ResizeAndCompressImageAsync(Stream inputStream, int maxWidth, int maxHeight, int quality)
        {
            // Copy incoming stream so we can read metadata and decode repeatedly
            var ms = new MemoryStream();
            // The copy lets the metadata read and the decode each start again from position 0.
            await inputStream.CopyToAsync(ms);
            ms.Position = 0;

            // Read EXIF orientation (if any)
            int rotationDegrees = 0;
            try
            {
                ms.Position = 0;
                // Any failure while reading, for example with an unknown format, falls into the
                // empty catch below and leaves rotationDegrees at 0.
                var dirs = MetadataExtractor.ImageMetadataReader.ReadMetadata(ms);
                var exifIfd0 = dirs.OfType<ExifIfd0Directory>().FirstOrDefault();
                var exifSub = dirs.OfType<ExifSubIfdDirectory>().FirstOrDefault();

                int orientation = 1;
                // The orientation is looked for in IFD0, then in the Exif SubIFD, then as a raw
                // value parsed from its text; if none is found it stays 1. Mirrored orientations
                // (2, 4, 5, 7) map to 0, so no flip is applied.
                if (exifIfd0 != null && exifIfd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out int o1))
                    orientation = o1;
                else if (exifSub != null && exifSub.TryGetInt32(ExifDirectoryBase.TagOrientation, out int o2))
                    orientation = o2;
                else
                {
                    var raw = exifIfd0?.GetObject(ExifDirectoryBase.TagOrientation) ?? exifSub?.GetObject(ExifDirectoryBase.TagOrientation);
                    if (raw != null && int.TryParse(raw.ToString(), out int o3))
                        orientation = o3;
                }

                // Map EXIF orientation to degrees to rotate the bitmap so it is upright
                // 1 = normal, 3 = 180°, 6 = 90° CW (rotate 90), 8 = 270° CW (rotate 270)
                rotationDegrees = orientation switch
                {
                    3 => 180,
                    6 => 90,
                    8 => 270,
                    _ => 0
                };
            }
            catch
            {
                // If metadata read fails, continue without rotation
            }

            // Rewound so that ms can be returned as-is when decoding fails.
            ms.Position = 0;

            // Decode full bitmap (no downsampling before we know rotation is handled). It is decoded
            // from a copy, because decoding closes the stream it reads when the bytes are no image.
            using var decoded = SkiaSharp.SKBitmap.Decode(new MemoryStream(ms.ToArray()));
            // An undecodable image is returned with the original bytes, not re-encoded.
            if (decoded == null)
            {
                ms.Position = 0;
                return ms;
            }

            // Apply rotation so the pixel data itself is upright
            var bitmapToDraw = decoded;
            // A 90 or 270 rotation swaps width and height, so the scale below is computed on the
            // upright size.
            if (rotationDegrees != 0)
            {
                bitmapToDraw = RotateBitmap(decoded, rotationDegrees);
            }

            // Scale if needed
            var originalWidth = bitmapToDraw.Width;
            var originalHeight = bitmapToDraw.Height;
            // Example: 4000×3000 into 1920×1080 gives min(0.48, 0.36) = 0.36, so 1440×1080. Images
            // already inside the bounds get a scale above 1, which is clamped to 1, so they are
            // never enlarged.
            double scale = Math.Min((double)maxWidth / originalWidth, (double)maxHeight / originalHeight);
            if (scale > 1) scale = 1;

            SkiaSharp.SKBitmap resizedBitmap = bitmapToDraw;
            if (scale < 1)
            {
                // The casts truncate: a width of 1001 at scale 0.5 becomes 500.
                var newWidth = (int)(originalWidth * scale);
                var newHeight = (int)(originalHeight * scale);
                var info = new SkiaSharp.SKImageInfo(newWidth, newHeight);
                // Unlike a metadata error, a failed resize throws to the caller.
                var r = bitmapToDraw.Resize(info, SkiaSharp.SKFilterQuality.Medium);
                if (r == null)
                    throw new Exception("Resize failed");
                // The rotated intermediate is released once the resized copy exists; decoded is
                // released by its using.
                if (!ReferenceEquals(bitmapToDraw, decoded))
                    bitmapToDraw.Dispose(); // dispose intermediate rotated bitmap
                resizedBitmap = r;
            }

            // Encode to JPEG with desired quality
            using var image = SkiaSharp.SKImage.FromBitmap(resizedBitmap);
            using var data = image.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, quality);
            // quality is passed to Encode as the JPEG quality level, 0–100.
            var outMs = new MemoryStream();
            data.SaveTo(outMs);
            outMs.Position = 0;

            // cleanup
            if (!ReferenceEquals(resizedBitmap, bitmapToDraw))
                resizedBitmap.Dispose();

            if (!ReferenceEquals(bitmapToDraw, decoded))
                bitmapToDraw.Dispose();

            return outMs;
        }
        /// <summary>
        /// Suppress 'NA' dropdown opens (Manufacturer / Model) that occur right after reset, enforcing Description gating.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Outside the Data Entry tab, found either by reference or by its header text, any
            // combo that opens is closed again; any exception here is swallowed.
            try
            {
                // Only allow opening for the Data Entry tab
                bool isDataEntry = (tabView?.SelectedItem == dataEntryTab ||
                                    string.Equals(tabView?.SelectedItem?.HeaderText, "Data Entry", StringComparison.OrdinalIgnoreCase));
                if (!isDataEntry)
                {
                    if (sender is RadComboBox cbClose)
                        cbClose.IsDropDownOpen = false;
                    return;
                }
                if (sender is RadComboBox cb)
                {
                    var txt = cb.Text?.Trim();
                    // "NA" is trimmed and matched ignoring case, so " na " closes the dropdown as
                    // well.
                    if (string.Equals(txt, "NA", StringComparison.OrdinalIgnoreCase))
                    {
                        cb.IsDropDownOpen = false;
                        _suppressNextComboDropDown = true;
                    }
                }
            }
            catch { }
        }

        // Overlay helper: aggressively close any open dropdowns & remove focus.
        private void ForceCloseDropdownsAndSuppress()
        {
            // Both save handlers call this first, so no dropdown or keyboard stays up over the
            // reload.
            try
            {
                // Suppress any subsequent dropdown auto-open until Description changes
                _suppressNextComboDropDown = true;
                // The loops already cover all four fields; the single calls below repeat this for
                // three of them.
                CloseActiveDropDowns();
                UnfocusAllInputs();
                // Explicit individual collapse (in case they are visible & not captured in CloseActiveDropDowns)
                DescriptionComboBox?.Unfocus();
                ManufacturerComboBox?.Unfocus();
                ModelEntry?.Unfocus();
                if (DescriptionComboBox != null) DescriptionComboBox.IsDropDownOpen = false;
                if (ManufacturerComboBox != null) ManufacturerComboBox.IsDropDownOpen = false;
                if (ModelEntry != null) ModelEntry.IsDropDownOpen = false;
            }
            catch { }
        }

        public bool IsEditingProject
        {
            get => _isEditingProject;
            set
            {
                // Notifies only on a real change, so setting the same value twice raises nothing.
                if (_isEditingProject == value) return;
                _isEditingProject = value;
                OnPropertyChanged(nameof(IsEditingProject));
            }
        }

        private void ToggleEditProject_Clicked(object sender, EventArgs e)
        {
            IsEditingProject = !IsEditingProject;
        }

        private async void CancelEditProject_Clicked(object sender, EventArgs e)
        {
            // Forget unsaved edits by re-loading from server.
            IsEditingProject = false;
            // The reload replaces Project with the server copy, which drops unsaved field edits.
            await LoadData();
        }

        /// <summary>
        /// Both names are required, and whitespace-only counts as missing. An early return still
        /// passes through finally, which resets IsBusyAdding.
        /// </summary>
        private async void SaveProjectAsync(object sender, EventArgs e)
        {
            try
            {
                // basic validation for required local fields
                var accountName = Project?.Account?.Name?.Trim();
                var contactName = Project?.Contact?.Name?.Trim();
                if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(contactName))
                {
                    await DisplayAlert("Validation Error", "Account and Contact are required.", "OK");
                    return;
                }

                // Example: "pickup scheduled" becomes "Pickup Scheduled"; null or an unknown
                // status such as "Closed" becomes "Open". Each entry in the list differs ignoring
                // case, so at most one matches.
                Project.Status = NormalizeStatus(Project.Status);
                // Set only after validation; finally clears it even when the PUT throws.
                IsBusyAdding = true;

                var url = AppData.ProjectServiceEndpoint;
                // The whole Project object is sent as JSON to the project endpoint, not only the
                // edited fields.
                var response = await httpClient.PutAsJsonAsync(url, Project);

                if (response.IsSuccessStatusCode)
                {
                    // Edit mode ends before the success alert, and the reload is awaited after the
                    // alert is closed.
                    IsEditingProject = false;
                    await DisplayAlert("Success", "Project updated.", "OK");
                    await LoadData(); // reload latest from server
                }
                else
                {
                    var error = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Error", $"Update failed: {response.StatusCode}\n{error}", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                IsBusyAdding = false;
            }
        }

        private async void EditProjectInfoClicked(object sender, EventArgs e)
        {
            // The popup receives this same Project object, together with the shared client and the
            // project endpoint.
            var popup = new ProjectEditPopup(Project, httpClient, AppData.ProjectServiceEndpoint);
            // Subscribed before the popup is shown; the page reloads only when the popup reports
            // an update.
            popup.PopupClosed += async (bool updated) =>
            {
                if (updated)
                {
                    await LoadData(); // reload project data from server
                }
            };
            await this.ShowPopupAsync(popup); // display the edit popup
        }

        // Client-side canonical status list (mirror server).
        private static readonly string[] _validStatuses = new[]
        {
    "AppraiseNow Project",
    "Open",
    "Appraisal",
    "Ready for report",
    "PO Generated",
    "Pickup Scheduled",
    "Completed"
};


        /// <summary>
        /// A photo entry whose two setters notify bindings only on a real change.
        /// </summary>
        public class ImageItem : INotifyPropertyChanged
        {
            ImageSource imageSource;
            public ImageSource ImageSource
            {
                get => imageSource;
                set
                {
                    if (imageSource != value)
                    {
                        imageSource = value;
                        OnPropertyChanged();
                    }
                }
            }

            /// <summary>
            /// A new item starts out selected.
            /// </summary>
            bool isSelected = true;
            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        OnPropertyChanged();
                    }
                }
            }

            /// <summary>
            /// Plain property with no notification, so a change after binding does not refresh
            /// anything.
            /// </summary>
            public string LocalPath { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
                => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        // Called after an existing line was updated: reload and re-select it in the Data Entry fields.
        private async void OnExistingLineUpdated(AppraisalLine updatedLine)
        {
            // Dropdowns are closed before the null check, so they close even when the save
            // returned nothing.
            ForceCloseDropdownsAndSuppress();
            if (updatedLine == null) return;

            CurrentAppraisalLine = updatedLine;
            // A result without a positive id stops here, before any reload, so the page keeps
            // showing its previous data.
            if (!(CurrentAppraisalLine?.AppraisalLineId > 0)) return;

            AppData.Instance._appraisalID = CurrentAppraisalLine.AppraisalLineId;
            // Captured before LoadData, because the reload's RefreshLinesBindings clears unlocked
            // fields and the locked values are put back afterwards.
            CaptureLockedFieldValues();
            await LoadData();

            // Re-found by id so that CurrentAppraisalLine refers to the reloaded object that the
            // grid now shows.
            var refreshed = _projectViewModel.Project?.AppraisalLines?.FirstOrDefault(x => x.AppraisalLineId == CurrentAppraisalLine.AppraisalLineId);
            if (refreshed != null)
                CurrentAppraisalLine = refreshed;

            // With _isEditMode already false, the populate call below does nothing, so the fields
            // end up with locked values and blanks, ready for the next line.
            ApplyLockedFieldValues(true);
            ReapplyLockedComboText();
            PopulateDataEntryFieldsFromCurrentLine();
        }

        // Called after a line was saved: reload and keep locked field values.
        private async void OnLineSaved(AppraisalLine updatedLine)
        {
            // A null result leaves the previous current line in place.
            ForceCloseDropdownsAndSuppress();
            if (updatedLine != null)
                CurrentAppraisalLine = updatedLine;

            CaptureLockedFieldValues();
            // LoadData looks up CurrentAppraisalLine's id in the reloaded project, so the new
            // line, with the id the server gave it, becomes the target for photos.
            await LoadData();

            var refreshed = _projectViewModel.Project?.AppraisalLines?.FirstOrDefault(x => x.AppraisalLineId == CurrentAppraisalLine.AppraisalLineId);
            if (refreshed != null)
                CurrentAppraisalLine = refreshed;

            // Locked fields get their kept values back and the rest are emptied for the next line.
            ApplyLockedFieldValues(true);
            ReapplyLockedComboText();
            PopulateDataEntryFieldsFromCurrentLine();
        }

        private async void OnEditAppraisalLine(object sender, EventArgs e)
        {
            try
            {
                AppraisalLine line = null;
                // The line comes from the BindingContext of a tap recognizer's parent, or else
                // from the sender's own.
                if (sender is TapGestureRecognizer tap && tap.Parent is BindableObject p && p.BindingContext is AppraisalLine l1)
                    line = l1;
                else if (sender is BindableObject bo && bo.BindingContext is AppraisalLine l2)
                    line = l2;

                if (line == null) return;

                // Edit mode is set before populating, because
                // PopulateDataEntryFieldsFromCurrentLine returns early otherwise.
                _isEditMode = true;
                CurrentAppraisalLine = line;
                AppData.Instance._appraisalID = line.AppraisalLineId;
                OnPropertyChanged(nameof(CurrentAppraisalLine));

                PopulateDataEntryFieldsFromCurrentLine();
                // A line with an empty description or manufacturer shows the locked value in that
                // field, and a later Save sends that value.
                ReapplyLockedComboText();
                try
                {
                    // The tab is chosen by reference, or else by finding the header "Data Entry";
                    // any failure leaves the current tab as it is.
                    if (dataEntryTab != null)
                        tabView.SelectedItem = dataEntryTab;
                    else
                    {
                        var idx = tabView.Items.Select((it, i) => new { it, i }).FirstOrDefault(x => string.Equals(x.it.HeaderText, "Data Entry", StringComparison.OrdinalIgnoreCase))?.i ?? -1;
                        if (idx >= 0) tabView.SelectedIndex = idx;
                    }
                }
                catch { }
            }
            catch (Exception)
            {
            }
        }

        // Utility: returns a rotated copy of src by the given degrees (90, 180, 270 supported).
        // If degrees == 0, returns src (caller should not dispose in that case if same instance).
        internal static SkiaSharp.SKBitmap RotateBitmap(SkiaSharp.SKBitmap src, int degrees)
        {
            // Any multiple of 360, e.g. 0, 360 or -360, returns src itself rather than a copy.
            if (degrees % 360 == 0) return src;

            SkiaSharp.SKBitmap dst;
            switch (degrees)
            {
                case 90:
                case 270:
                    // A quarter turn swaps the size: a 4000×3000 source gives a 3000×4000
                    // destination.
                    dst = new SkiaSharp.SKBitmap(src.Height, src.Width, false);
                    break;
                case 180:
                    dst = new SkiaSharp.SKBitmap(src.Width, src.Height, false);
                    break;
                // Any other angle, e.g. 45, gets a same-size bitmap and none of the transforms
                // below, so the result is an unrotated copy.
                default:
                    dst = new SkiaSharp.SKBitmap(src.Width, src.Height, false);
                    break;
            }

            using var canvas = new SkiaSharp.SKCanvas(dst);
            // Move origin so rotation is performed around appropriate center
            switch (degrees)
            {
                case 90:
                    // A source pixel (x, y) lands at (dst.Width − y, x), so the top-left corner
                    // moves to the top-right: a clockwise quarter turn.
                    canvas.Translate(dst.Width, 0);
                    canvas.RotateDegrees(90);
                    break;
                case 180:
                    // A pixel (x, y) lands at (Width − x, Height − y).
                    canvas.Translate(dst.Width, dst.Height);
                    canvas.RotateDegrees(180);
                    break;
                case 270:
                    // A pixel (x, y) lands at (y, dst.Height − x), so the top-left corner moves to
                    // the bottom-left.
                    canvas.Translate(0, dst.Height);
                    canvas.RotateDegrees(270);
                    break;
            }

            // Drawn at the origin; the canvas transform alone places it.
            canvas.DrawBitmap(src, 0, 0);
            return dst;
        }


        /// <summary>
        /// Any exception is swallowed: for example, a null project after a failed load throws at
        /// the first rebind, and the rooms and field clearing are skipped.
        /// </summary>
        private void RefreshLinesBindings()
        {
            try
            {
                // Set to null first so that the grid rebuilds even when the same collection
                // instance comes back.
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = _projectViewModel.Project.AppraisalLines;
                UpdateUnifiedScrollDataGridHeight();
                if (LinesCollectionView != null)
                {
                    LinesCollectionView.ItemsSource = null;
                    LinesCollectionView.ItemsSource = _projectViewModel.Project.AppraisalLines;
                }

                // Initialize the rooms list from the existing lines
                InitializeRoomsIfNeeded();

                // Ensure first entry into Data Entry tab won't reset locked selections
                _firstDataEntryLoad = true;

                _allowLockContent = false;

                // These run on every load, after the flag above is set, so unlocked room and
                // description fields start empty.
                ClearLocationFieldsForFirstDataEntry();
                ClearDescriptionSelectionIfNotLocked();
            }
            catch (Exception)
            {
            }
            
        }

    }
}
