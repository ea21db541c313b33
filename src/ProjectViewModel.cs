/*
 * Loads projects from an HTTP endpoint, drops those with status "Deleted", optionally keeps one
 * ProjectType, orders them by workflow status and caps them at 1000. It then links each project to
 * its account and primary contact, fetched from two further endpoints. ApplyModeFilter splits the
 * resulting Projects into Resale or non-Resale entries as FilteredProjects, and RecordCount
 * follows that list. InitializeAsync chains the load and the filter. Single projects can be
 * fetched by id into Project and ProjectStatus, and errors from the network calls reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using GarraBex.Models;
using static Microsoft.Maui.ApplicationModel.Permissions;

public class ProjectViewModel : INotifyPropertyChanged
{
    private readonly HttpClient _http;
    private readonly string _projectServiceEndpoint;
    private ObservableCollection<Project> _projects;
    private ObservableCollection<Project> _filteredProjects;
    private Project _selectedProject;
    private int _recordCount;
    public string ProjectId { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public string AccountName { get; set; }
    public string PrimaryContactName { get; set; }
    public DateTime CreatedDate { get; set; }
    public string Status { get; set; }
    public Project Project { get; set; }
    /// <summary>
    /// Filled by GetAccountsMain from AppData's endpoint, not from the endpoint passed to the
    /// constructor.
    /// </summary>
    public IEnumerable<Account> AllAccounts { get; private set; }
    public IEnumerable<Account> Accounts { get; private set; }
    public IEnumerable<AllContacts> AllContacts { get; private set; }

    public async Task GetAccountsMain()
    {
        // GetFromJsonAsync throws on a non-success status. Inside LoadDataOnline that ends the
        // run, projects are left unlinked, and the caller gets the exception.
        AllAccounts = await _http.GetFromJsonAsync<List<Account>>(GarraBex.AppData.AccountServiceEndpoint);
    }
    public async Task GetContactsMain()
    {
        AllContacts = await _http.GetFromJsonAsync<List<AllContacts>>(GarraBex.AppData.ContactServiceEndpoint);
    }
    public async Task<Project> GetProject(int id)
    {
        // The URL is the endpoint plus "/" and the id, e.g. id 42 gives ".../42"; a null JSON body
        // yields and stores null.
        var project = await _http.GetFromJsonAsync<Project>($"{_projectServiceEndpoint}/{id}");

        Project = project;
        return project;
    }


    public event PropertyChangedEventHandler PropertyChanged;
    public Project CurrentProject { get; }
    public ObservableCollection<Project> Projects
    {
        get => _projects;
        set
        {
            _projects = value;
            OnPropertyChanged(nameof(Projects));
        }
    }

    public ObservableCollection<Project> FilteredProjects
    {
        get => _filteredProjects;
        set
        {
            _filteredProjects = value;
            OnPropertyChanged(nameof(FilteredProjects));
            // RecordCount follows each replacement of the collection, with null counting as 0;
            // items added to the collection in place do not update it.
            RecordCount = _filteredProjects?.Count ?? 0;
        }
    }
    public Account Account { get; set; } = new Account();
    public AllContacts Contacts { get; set; } = new AllContacts();
    public IEnumerable<Project> ProjectsMain { get; set; } = new List<Project>();
    public InventoryLineVM Line { get; set; } = new InventoryLineVM();
    public string ProjectStatus { get; set; } = "";
    public string FileName { get; set; } = "ProjectExport";
    public bool ShowMyRecordsOnly { get; set; } = true;
    /// <summary>
    /// Order here drives the sort in LoadDataOnline: an earlier entry places a project earlier in
    /// the list.
    /// </summary>
    public List<string> StatusOptions { get; set; } = new List<string>
    {
       "AppraiseNow Project",
        "Open",
        "Appraisal",
        "Ready for report",
        "PO Generated",
        "Pickup Scheduled",
        "Completed"
    };
    public ManufacturerListViewModel ManufacturerVM { get; set; } = new ManufacturerListViewModel();
    public Project SelectedProject
    {
        get => _selectedProject;
        set
        {
            // Assigning the current value again raises no event.
            if (_selectedProject != value)
            {
                _selectedProject = value;
                OnPropertyChanged(nameof(SelectedProject));
            }
        }
    }

    public int RecordCount
    {
        get => _recordCount;
        private set
        {
            if (_recordCount != value)
            {
                _recordCount = value;
                OnPropertyChanged(nameof(RecordCount));
            }
        }
    }

    public ProjectViewModel(
        HttpClient http,
        string projectServiceEndpoint)
    {
        _http = http;
        _projectServiceEndpoint = projectServiceEndpoint;
    }

    public async Task InitializeAsync()
    {
        // Only load once
        if (Projects == null || Projects.Count == 0)
        {
            // A load that yields no projects leaves the count at 0, so the next call fetches
            // again.
            await LoadDataOnline();
        }
        // The filter is only built when it was never set; later calls keep the earlier
        // FilteredProjects even after a fresh load.
        if (FilteredProjects == null)
        {
            ApplyModeFilter(false);
        }
    }

    public async Task LoadProjectById(int id)
    {
        try
        {
            Project = await GetProject(id);
            // A null project makes this line throw, which the catch then handles like a network
            // failure.
            ProjectStatus = Project.Status;
        }
        catch (Exception)
        {
            // Nothing of an earlier project stays, and the caller learns of the failure.
            Project = null;
            ProjectStatus = "";
            throw;
        }
    }

    public async Task GetProjectsMain()
    {
        var response = await _http.GetAsync(_projectServiceEndpoint);
        if (response.IsSuccessStatusCode)
        {
            var json = await response.Content.ReadAsStringAsync();
            // JSON names are matched camelCase and case-insensitively.
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            };
            Projects = System.Text.Json.JsonSerializer.Deserialize<ObservableCollection<Project>>(json, options);
        }
        else
        {
            var errorResponse = await response.Content.ReadAsStringAsync();
            // Status code and body go into the message; Projects keeps its earlier value.
            throw new HttpRequestException($"{response.StatusCode}\n{errorResponse}", null, response.StatusCode);
        }
    }
    public async Task LoadDataOnline(ProjectType? filterType = null)
    {
        // If the fetch fails, the caller gets the exception and Projects keeps its earlier value,
        // which may be this empty collection.
        if (Projects == null)
        {
            Projects = new ObservableCollection<Project>();
        }

        await GetProjectsMain();

        // An empty result skips filtering and linking, so ProjectsMain, Accounts and AllContacts
        // keep what they held before.
        if (Projects != null && Projects.Any())
        {
            var filtered = Projects.Where(x => x.Status != "Deleted");

            if (filterType != null)
            {
                filtered = filtered.Where(p => p.Type == filterType.Value);
            }

            // The reversed list gives "Completed" index 0 up to "AppraiseNow Project" index 6, so
            // descending order puts "AppraiseNow Project" first and "Completed" last; unknown
            // statuses get -1 and come after "Completed". Ties are ordered by higher ProjectId
            // first.
            ProjectsMain = new ObservableCollection<Project>(
                filtered
                    .OrderByDescending(item => StatusOptions.AsEnumerable().Reverse().ToList().IndexOf(item.Status))
                    .ThenByDescending(x => x.ProjectId)
                    .Take(1000)
            );
            // The cast holds because ProjectsMain was just built as an ObservableCollection.
            Projects = (ObservableCollection<Project>)ProjectsMain;

            await GetAccountsMain();
            await GetContactsMain();

            foreach (var project in Projects)
            {
                // The id goes through ToString and int.TryParse, so zero, negative or unparsable
                // ids leave the project without an account.
                if (int.TryParse(project.AccountId.ToString(), out int accountId) && accountId > 0)
                {
                    // Each project scans the full list; if ids repeat, the first matching account
                    // wins.
                    var account = AllAccounts.FirstOrDefault(x => x.AccountId == accountId);
                    if (account != null)
                    {
                        project.Account = account;
                        project.AccountName = account?.Name;
                    }
                }

                if (int.TryParse(project.PrimaryContactId.ToString(), out int contactId) && contactId > 0)
                {
                    var contact = AllContacts.FirstOrDefault(x => x.ContactId == contactId);
                    if (contact != null)
                    {
                        project.Contact = contact;

                        // A null part becomes empty, e.g. FirstName "Ann" with a null LastName
                        // gives "Ann ".
                        project.PrimaryContactName = contact?.FirstName + " " + contact?.LastName;
                        project.PrimaryContactEmail = contact?.Email;
                    }
                }
            }
            // Where is deferred, so Accounts reflects AllAccounts each time it is enumerated.
            Accounts = AllAccounts.Where(x => x.Status != "Deleted");

            if (AllContacts != null)
            {
                // Select is also deferred: Name is copied from FullName only when AllContacts is
                // enumerated, and again on every enumeration.
                AllContacts = AllContacts.Select(c =>
                {
                    c.Name = c.FullName;
                    return c;
                });
            }
        }
    }

    public void ApplyModeFilter(bool isInventoryMode)
    {
        if (Projects == null)
        {
            // With no projects, an empty list is set so RecordCount drops to 0, and the selection
            // is left as it was.
            FilteredProjects = new ObservableCollection<Project>();
            return;
        }

        // True keeps every non-Resale project; false keeps only Resale ones.
        var filtered = isInventoryMode
            ? Projects.Where(p => p.Type != ProjectType.Resale)
            : Projects.Where(p => p.Type == ProjectType.Resale);

        var prevSelectedId = SelectedProject?.ProjectId;
        FilteredProjects = new ObservableCollection<Project>(filtered);

        // Restore selection if possible
        if (prevSelectedId != null)
        {
            // If the earlier project is not in the new list, the selection becomes null.
            SelectedProject = FilteredProjects.FirstOrDefault(p => p.ProjectId == prevSelectedId);
        }
    }
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
