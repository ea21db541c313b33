/*
 * Loads the project list through a ProjectViewModel when the popup appears, filters it by the mode
 * switch, and navigates to ProjectDetailPage with the chosen project's id and mode. A dismiss
 * overlay follows the project combo box's IsDropDownOpen state, so a tap outside the list closes
 * it. The PropertyChanged handler and the tap, focus and reset handlers all call
 * SyncDismissOverlay to keep the two in step. A loading overlay is shown around the initial load
 * and around navigation.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Maui.Controls;          // use this namespace in MAUI 
using GarraBex.Models;
using System.ComponentModel.Design.Serialization;
using Microsoft.Maui.Storage;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using System.Net.NetworkInformation;
using Microsoft.Extensions.DependencyInjection;



//This file completes the back-end process behind the GetProject popup. It allows for user input of a project name or number, validates it, retrieves it and opens it.

namespace GarraBex.Views
{
    public partial class GetProjectPopup : ContentPage
    {
        /// <summary>
        /// Holds the project list, the mode filter and SelectedProject, which OnGetProjectClicked
        /// reads when navigating.
        /// </summary>
        private ProjectViewModel _projectViewModel;

        public GetProjectPopup()
        {
            InitializeComponent();
            // Falls back to a new HttpClient when the app's service provider has none registered.
            var httpClient = App.Services.GetService<HttpClient>() ?? new HttpClient();
            _projectViewModel = new ProjectViewModel(httpClient, AppData.ProjectServiceEndpoint);
            BindingContext = _projectViewModel;

            // Wire up RadComboBox property change event
            Loaded += (_, __) =>
            {
                if (ProjectIDEntry != null)
                {
                    // Subscribed on Loaded and removed on Unloaded, so the combo box's property
                    // changes are handled only while the page is in the visual tree, and again
                    // each time it reloads.
                    ProjectIDEntry.PropertyChanged += ProjectIDEntry_PropertyChanged;
                }
            };
            Unloaded += (_, __) =>
            {
                if (ProjectIDEntry != null)
                {
                    ProjectIDEntry.PropertyChanged -= ProjectIDEntry_PropertyChanged;
                }
            };
        }

        private void SetLoading(bool value)
        {
            try
            {
                // Runs on the main thread because it is called from async handlers; any exception
                // from dispatching is swallowed so toggling the loading state never fails the
                // caller.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (LoadingOverlay != null)
                    {
                        LoadingOverlay.IsVisible = value;
                        // While hidden, the overlay lets touches through; while shown, it blocks
                        // input to the controls behind it.
                        LoadingOverlay.InputTransparent = !value;
                    }
                    if (LoadingIndicator != null)
                    {
                        LoadingIndicator.IsBusy = value;    // toggles animation
                        LoadingIndicator.IsVisible = value; // ensure visual isn't hidden
                    }
                });
            }
            catch { }
        }

        private void ProjectIDEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the drop-down open state matters here; all other property changes are ignored.
            if (e.PropertyName == "IsDropDownOpen")
            {
                SyncDismissOverlay();
            }
        }

        private void SyncDismissOverlay()
        {
            if (DismissOverlay == null || ProjectIDEntry == null)
                return;

            var open = ProjectIDEntry.IsDropDownOpen;
            DismissOverlay.IsVisible = open;
            // The overlay is visible and catches taps only while the drop-down is open, so a tap
            // outside reaches OnDismissOverlayTapped.
            DismissOverlay.InputTransparent = !open;
        }

        private void ResetProjectComboFilter(bool preserveOpenState = false)
        {
            try
            {
                if (ProjectIDEntry == null)
                {
                    return;
                }

                // Read before the text is cleared, so the open state can be restored at the end
                // when preserveOpenState is true.
                var wasOpen = ProjectIDEntry.IsDropDownOpen;
                ProjectIDEntry.Text = string.Empty;

                var filteringState = ProjectIDEntry.IsFilteringEnabled;
                // Cycles filtering off and back to its prior value after the text is cleared;
                // IsFilteringEnabled ends where it started.
                ProjectIDEntry.IsFilteringEnabled = false;
                ProjectIDEntry.IsFilteringEnabled = filteringState;

                if (preserveOpenState && wasOpen)
                {
                    ProjectIDEntry.IsDropDownOpen = true;
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                // Runs even after an early return or a caught exception, so the dismiss overlay
                // matches the final drop-down state.
                SyncDismissOverlay();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                SetLoading(true);
                await _projectViewModel.InitializeAsync();
                // Applied only after loading, so the first list shown already matches the switch
                // position.
                _projectViewModel.ApplyModeFilter(ModeSwitch.IsToggled);
                ResetProjectComboFilter();
            }
            catch (Exception)
            {
                // A failure in loading, filtering or resetting shows this one generic alert; the
                // finally block still hides the loading overlay.
                await DisplayAlert("Error", "Unable to load projects.", "OK");
            }
            finally
            {
                // Make sure we show projects immediately when the popup appears
                SetLoading(false);
            }
        }

        private void ModeSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            _projectViewModel.ApplyModeFilter(e.Value);
            // preserveOpenState keeps the drop-down open if it was open while the switch was
            // flipped.
            ResetProjectComboFilter(preserveOpenState: true);
        }

        private async void OnGetProjectClicked(object sender, EventArgs e)
        {
            var selectedProject = _projectViewModel.SelectedProject;
            if (selectedProject == null)
            {
                await DisplayAlert("Alert", "Please select a project from the list before continuing.", "OK");
                return;
            }

            SetLoading(true);
            try
            {
                // Every type other than Resale maps to "inventory"; for example, a Resale project
                // gives "resale".
                var mode = selectedProject.Type == ProjectType.Resale ? "resale" : "inventory";

                var shellNavigationState = new ShellNavigationState("ProjectDetailPage");
                var queryParameters = new Dictionary<string, object>
                {
                    { "projectId", selectedProject.ProjectId.ToString() },
                    { "mode", mode }
                };
                // The project id goes as a string, and mode as "resale" or "inventory", in the
                // query parameters of an animated navigation.
                await Shell.Current.GoToAsync(shellNavigationState, true, queryParameters);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Unable to open project.\n{ex.Message}", "OK");
            }
            finally
            {
                SetLoading(false);
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The "//" prefix is an absolute Shell route, so navigation resets to Home rather than
            // popping just this page.
            await Shell.Current.GoToAsync("//Home", true);
        }

        private void ProjectIDEntry_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is Picker picker)
            {
                // Acts only when the sender is a Picker whose item is a Project; otherwise the
                // view model's selection is left unchanged.
                if (picker.SelectedItem is Project selected)
                {
                    _projectViewModel.SelectedProject = selected;
                    // The switch on means non-resale, matching the "inventory" mode chosen in
                    // OnGetProjectClicked.
                    var newToggle = selected.Type != ProjectType.Resale;
                    if (ModeSwitch.IsToggled != newToggle)
                    {
                        // The handler is detached while IsToggled is set, so this change skips
                        // ApplyModeFilter and ResetProjectComboFilter, which would clear the text
                        // of the project just picked.
                        ModeSwitch.Toggled -= ModeSwitch_Toggled;
                        ModeSwitch.IsToggled = newToggle;
                        ModeSwitch.Toggled += ModeSwitch_Toggled;
                    }
                }
            }
        }

        private void OnDismissOverlayTapped(object sender, TappedEventArgs e)
        {
            try
            {
                // The finally block resyncs the overlay even if closing the drop-down throws.
                if (ProjectIDEntry?.IsDropDownOpen == true)
                {
                    ProjectIDEntry.IsDropDownOpen = false;
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                SyncDismissOverlay();
            }
        }

        private void OnOutsideTapped(object sender, TappedEventArgs e)
        {
            try
            {
                // Same behaviour as OnDismissOverlayTapped, for taps on the outer area.
                if (ProjectIDEntry?.IsDropDownOpen == true)
                {
                    ProjectIDEntry.IsDropDownOpen = false;
                }
            }
            catch
            {
                // ignore
            }
            finally
            {
                SyncDismissOverlay();
            }
        }

        private void ProjectIDEntry_Tapped(object sender, TappedEventArgs e)
        {
            if (ProjectIDEntry == null) return;
            // Do NOT wipe the selection; simply open the dropdown if closed
            if (!ProjectIDEntry.IsDropDownOpen)
            {
                // Only when closed: clears the filter text and opens the list, so a tap on an
                // already open list leaves it as it is.
                ResetProjectComboFilter();
                ProjectIDEntry.IsDropDownOpen = true;
            }
        }

        private void ProjectIDEntry_Focused(object sender, FocusEventArgs e)
        {
            if (ProjectIDEntry == null) return;
            // Do NOT wipe the selection; just open the dropdown when focused
            ResetProjectComboFilter();
            // Unlike the tap handler, this opens the list on every focus and resets the filter
            // text each time.
            ProjectIDEntry.IsDropDownOpen = true;
            SyncDismissOverlay();
        }

        private void ProjectIDEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Keep dropdown behavior predictable on focus loss
            if (ProjectIDEntry?.IsDropDownOpen == true)
            {
                // Closes the drop-down on focus loss; the sync below then hides the overlay.
                ProjectIDEntry.IsDropDownOpen = false;
            }

            SyncDismissOverlay();
        }


    }
}
