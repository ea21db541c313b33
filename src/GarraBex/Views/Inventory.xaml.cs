/*
 * Code-behind for a MAUI page that lists projects, filters them by search text and opens a detail
 * page when one is tapped. The page is its own binding context. A ProjectViewModel built on the
 * page's HttpClient loads the projects, both at construction and each time the page appears. After
 * each load, and whenever SearchText changes, FilterProjects rebuilds FilteredProjects from the
 * view model's list.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Identity.Client.Extensions.Msal;
using System.Net.Http.Json;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using GarraBex.Models;
using System.Linq;
using Telerik.Maui;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace GarraBex.Views;

public partial class Inventory : ContentPage, INotifyPropertyChanged
{
    private readonly HttpClient httpClient = new HttpClient(); 
    private ProjectViewModel? _projectViewModel;
    private bool _isLoading;
    private string _searchText;
    public List<Project> Projects { get; set; }
    public List<Account> Accounts { get; set; }
    public List<AllContacts> Contacts { get; set; }

    /// <summary>
    /// Declared with new, so OnPropertyChanged below raises this event rather than the one
    /// inherited from the page.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText != value)
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Filtering runs synchronously on every change to the text, and does nothing until
                // the view model has a project list.
                FilterProjects();
            }
        }
    }

    private ObservableCollection<Project> _filteredProjects = new();

    /// <summary>
    /// FilterProjects swaps in a whole new collection rather than editing this one, so this
    /// setter's notification is what refreshes the bound list.
    /// </summary>
    public ObservableCollection<Project> FilteredProjects
    {
        get => _filteredProjects;
        set
        {
            _filteredProjects = value;
            OnPropertyChanged(nameof(FilteredProjects));
        }
    }


    public Inventory()
{
    // Set before InitializeComponent so the XAML bindings resolve against this page.
    BindingContext = this; 
    InitializeComponent();
    InitializeViewModel(httpClient);
}

private void InitializeViewModel(HttpClient httpClient)
{
    _projectViewModel = new ProjectViewModel(httpClient, AppData.ProjectServiceEndpoint);
    BindingContext = this;
    // LoadData is async void, so the constructor does not wait for it. OnAppearing starts another
    // load as well.
    LoadData();
}

protected override void OnAppearing()
{
    base.OnAppearing();
    LoadData();
}


    private async void LoadData()
    {
        if (_projectViewModel == null) return;

        IsLoading = true;
        try
        {
            await _projectViewModel.LoadDataOnline();

            // The filtered collection is replaced and the busy flag cleared on the main thread,
            // because both are bound to the UI.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                FilterProjects();
                IsLoading = false;
            });
        }
        catch (Exception ex)
        {
            // Clears the busy indicator so a failed load doesn't leave it spinning; the list keeps
            // whatever it showed before, and the user is told why.
            IsLoading = false;
            await ShowAlert("Error", "Unable to load projects: " + ex.Message);
        }
    }

    private void FilterProjects()
    {
        if (_projectViewModel?.Projects == null) return;

        if (string.IsNullOrWhiteSpace(SearchText))
        {
            FilteredProjects = new ObservableCollection<Project>(_projectViewModel.Projects);
            return;
        }

        // For example, the search "res" matches a project whose Type is ProjectType.Resale,
        // because the enum name is lowercased before it is compared.
        var searchLower = SearchText.ToLower();
        var filtered = _projectViewModel.Projects
            .Where(p =>
                (!string.IsNullOrEmpty(p.Name) && p.Name.ToLower().Contains(searchLower)) ||
                p.ProjectId.ToString().Contains(searchLower) ||
                p.Type.ToString().ToLower().Contains(searchLower))
            .ToList();

        FilteredProjects = new ObservableCollection<Project>(filtered);
    }
    
    private async void OnItemTapped(object sender, RadTappedEventArgs<object> e)
    {
        if (e.Data is Project selectedProject)
        {
            try
            {
                // Every type other than Resale opens the detail page in inventory mode.
                string projectType = selectedProject.Type == ProjectType.Resale 
                    ? "resale" 
                    : "inventory";

                // For example, resale project 42 navigates to
                // "ProjectDetailPage?projectId=42&mode=resale".
                await Shell.Current.GoToAsync($"ProjectDetailPage?projectId={selectedProject.ProjectId}&mode={projectType}");
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("Error", "Navigation failed: " + ex.Message, "OK");
            }
        }
        else
        {
            // Reached whenever the tapped data is not a Project, including when it is null.
            await DisplayAlert("Error", "Selected project is null.", "OK");
        }
    }

    protected new void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    private async Task ShowAlert(string title, string message)
    {
        // Marshalled to the main thread so the alert can be shown from LoadData's catch block,
        // whatever thread that code is running on.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await DisplayAlert(title, message, "OK");
        });
    }
}
