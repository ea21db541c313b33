/*
 * Collects a new project's details from this page's pickers and entries and posts them as JSON to
 * the project service. The constructor builds account and contact view models over one HttpClient,
 * binds them to the two pickers and starts their online loads without waiting for them. Choosing
 * an account narrows the contact picker to that account's contacts. On save, the form is copied
 * into ProjectToCreate and checked for a name, account and contact. It is then sent, and the
 * outcome is shown in an alert before returning to Home.
 */
using Microsoft.Maui.Controls;
using System;
using GarraBex.Models;
using System.Net.Http;
using System.Net.Http.Json;
using System.Linq;
using System.Threading.Tasks;
namespace GarraBex.Views;

public partial class AddProject : ContentPage
{
    private HttpClient httpClient = new HttpClient();
    /// <summary>
    /// One instance per page: each save click overwrites its fields rather than creating a new
    /// object.
    /// </summary>
    public Project ProjectToCreate { get; set; } = new Project();
    private AccountViewModel _accountViewModel;
    private ContactViewModel _contactViewModel;
    private static string AccountServiceEndpoint => AppData.AccountServiceEndpoint;
    private static string ContactServiceEndpoint => AppData.ContactServiceEndpoint;
    private static string ProjectServiceEndpoint => AppData.ProjectServiceEndpoint;

    public DateTime Today { get; set; }

    public AddProject()
    {
        InitializeComponent();
        Today = DateTime.Today;

        httpClient = new HttpClient();
        string accountApiUrl = AccountServiceEndpoint;
        string contactApiUrl = ContactServiceEndpoint;

        _accountViewModel = new AccountViewModel(httpClient, accountApiUrl);
        _contactViewModel = new ContactViewModel(httpClient, contactApiUrl);

        AccountPicker.BindingContext = _accountViewModel;
        ContactPicker.BindingContext = _contactViewModel;

        // The loads run on the thread pool and are not awaited, so the pickers fill whenever each
        // response arrives.
        Task.Run(async () => { await _accountViewModel.LoadDataOnline(); });
        Task.Run(async () => { await _contactViewModel.LoadDataOnline(); });

    }

    private async void AccountPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedAccount = AccountPicker.SelectedItem as Account;

        if (selectedAccount != null)
        {
            
            // Filters the contact view model's _Contacts by the chosen account's AccountId and
            // swaps in a new list as the contact picker's source.
            var contacts = _contactViewModel._Contacts.Where(c => c.AccountId == selectedAccount.AccountId).ToList();
            ContactPicker.ItemsSource = contacts;
        }
    }

    private async void AddUpdateButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // An empty selection becomes 0, which the required-field check below treats as
            // missing.
            int accountId = (AccountPicker.SelectedItem as Account)?.AccountId ?? 0;
            int contactId = (ContactPicker.SelectedItem as AllContacts)?.ContactId ?? 0;
            ProjectToCreate.Name = NameEntry.Text?.Trim() ?? "";
            // The picker labels are matched as exact strings, so renaming an item in the XAML
            // silently sends Appraisal. "I&A" matches because the XAML escape "&amp;" is read as
            // "&".
            ProjectToCreate.Type = (TypePicker.SelectedItem as string) switch
            {
                "I&A" => ProjectType.Appraisal,
                "Resale" => ProjectType.Resale,
                "AppraiseNow" => ProjectType.AppraiseNow,
                _ => ProjectType.Appraisal
            };
            ProjectToCreate.AccountId = accountId;
            ProjectToCreate.PrimaryContactId = contactId;
            ProjectToCreate.ProjectDate = DatePicker.Date;
            // Falls back to "Open" when no status is picked.
            ProjectToCreate.Status = StatusPicker.SelectedItem as string ?? "Open";
            ProjectToCreate.CreatedDate = DateTime.Now;
            ProjectToCreate.ModifiedDate = DateTime.Now;

            // Runs after every field has been copied, so a rejected attempt still leaves its
            // values in ProjectToCreate.
            if (string.IsNullOrWhiteSpace(ProjectToCreate.Name) || accountId == 0 || contactId == 0)
            {
                await DisplayAlert("Missing Data", "Please fill in all required fields.", "OK");
                return;
            }

            var response = await httpClient.PostAsJsonAsync(ProjectServiceEndpoint, ProjectToCreate);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<Project>();
                // A success response with an empty or null body reports ID 0.
                int projectId = result?.ProjectId ?? 0;
                await DisplayAlert("Success", $"Project added successfully. Project ID: {projectId}", "OK");
                await Shell.Current.GoToAsync("//Home");
            }
            else
            {
                var error = await response.Content.ReadAsStringAsync();
                // The server's raw response body is shown to the user as-is.
                await DisplayAlert("Error", "Failed to create record. Server says: " + error, "OK");
            }
        }
        catch (Exception ex)
        {
            // Network failures and JSON errors from the post or the read both end here as a single
            // alert.
            await DisplayAlert("Error", $"An error occurred: {ex.Message}", "OK");
        }
    }
   
    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        // Leaves without saving anything.
        await Shell.Current.GoToAsync("//Home");
    }
}
