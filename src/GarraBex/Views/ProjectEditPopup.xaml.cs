/*
 * Popup that edits a Project in place and saves it by sending the whole object as JSON in an HTTP
 * PUT to the given endpoint. The XAML binds to this instance, so the property setters write
 * straight into the shared Project, and cancelling does not undo those edits. On a success status
 * the save raises PopupClosed(true) and closes; otherwise it shows an alert and stays open.
 * SetBusy brackets the save so repeat clicks are ignored.
 */
using CommunityToolkit.Maui.Views;
using GarraBex.Models;
using System.ComponentModel;
using System.Net.Http.Json;

namespace GarraBex.Views;

public partial class ProjectEditPopup : Popup,
                                        INotifyPropertyChanged
{
    /// <summary>
    /// Raised with true after a successful save and with false on cancel, so subscribers can tell
    /// whether the Project was persisted.
    /// </summary>
    public event Action<bool>? PopupClosed;

    public event PropertyChangedEventHandler? PropertyChanged;

    private readonly Project _project;
    private readonly HttpClient _httpClient;
    private readonly string _endpoint;

    private bool _isBusy;

    public ProjectEditPopup(
        Project project,
        HttpClient httpClient,
        string endpoint)
    {
        InitializeComponent();

        _project = project;
        _httpClient = httpClient;
        _endpoint = endpoint;
        BindingContext = this;
    }

    // -------------------------------------------------
    // Binding helpers
    // -------------------------------------------------

    public Project Project => _project;

    public DateTime ProjectDate
    {
        // A missing date displays as today, but nothing is written back to the Project until the
        // picker sets a value.
        get => _project.ProjectDate ?? DateTime.Today;
        set
        {
            _project.ProjectDate = value;
            OnPropertyChanged(nameof(ProjectDate));
        }
    }

    public string TypeString
    {
        get => Project.Type.ToString();
        set
        {
            // Text that names no ProjectType is ignored, leaving Type and its binding unchanged.
            if (Enum.TryParse<ProjectType>(value, out var t))
            {
                Project.Type = t;
                OnPropertyChanged(nameof(TypeString));
            }
        }
    }

    // -------------------------------------------------
    // Busy helper
    // -------------------------------------------------

    private void SetBusy(bool busy)
    {
        _isBusy = busy;
        BusyOverlay.IsVisible = busy;
        BusyIndicator.IsVisible = busy;
        BusyIndicator.IsRunning = busy;

        SaveButton.IsEnabled = !busy;
        CancelButton.IsEnabled = !busy;
    }

    // -------------------------------------------------
    // Events
    // -------------------------------------------------

    private void CancelClicked(object? sender, EventArgs e)
    {
        // Cancel is ignored while a save is in flight, so the popup can't close mid-request.
        if (_isBusy)
        {
            return;
        }

        PopupClosed?.Invoke(false);
        _ = CloseAsync();
    }

    private async void SaveClicked(object? sender, EventArgs e)
    {
        if (_isBusy)
        {
            return;
        }

        try
        {
            SetBusy(true);

            var allowedStatuses = new[]
            {
                "AppraiseNow Project",
                "Open",
                "Appraisal",
                "Ready for report",
                "PO Generated",
                "Pickup Scheduled",
                "Completed"
            };

            // A null or unrecognized status, such as "closed", is replaced by "Open" before
            // sending; matching ignores case, so "open" is kept as typed.
            if (!allowedStatuses.Contains(Project.Status ?? "",
                                          StringComparer.OrdinalIgnoreCase))
            {
                Project.Status = "Open";
            }

            var response = await _httpClient.PutAsJsonAsync(_endpoint, _project);

            if (response.IsSuccessStatusCode)
            {
                PopupClosed?.Invoke(true);
                await CloseAsync();
            }
            else
            {
                // The response body is shown as-is so server messages reach the user, and the
                // popup stays open for another try.
                var body = await response.Content.ReadAsStringAsync();
                await Application.Current.MainPage.DisplayAlert(
                    "Error",
                    $"Save failed: {body}",
                    "OK");
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert(
                "Error",
                ex.Message,
                "OK");
        }
        finally
        {
            // Runs even after a successful close, re-enabling the buttons.
            SetBusy(false);
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this,
            new PropertyChangedEventArgs(propertyName));
    }
}
