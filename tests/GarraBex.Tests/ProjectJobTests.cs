/*
 * Exercises the project list flows end to end against the records service. It covers creating a
 * project from Home, choosing one to update through a resale/other-types switch and a searchable
 * combo, searching the Inventory page, and reporting a refused list. Results are confirmed by
 * fetching the stored projects directly over HTTP. The view model's online load is also called
 * directly to check how it filters, orders and links accounts and contacts.
 */
using System.Net.Http.Json;
using GarraBex;
using GarraBex.Models;
using Xunit;

public class ProjectJobTests
{
    /// <summary>
    /// Reads the whole stored list straight from the service, bypassing the app.
    /// </summary>
    private static List<Project> StoredProjects() =>
        new HttpClient().GetFromJsonAsync<List<Project>>(AppData.ProjectServiceEndpoint).GetAwaiter().GetResult()!;

    [Fact]
    public void NewProject_PostsItAndItShowsInUpdateProjectAndInventory()
    {
        using var phone = new TestPhone();
        phone.Do("go //Home");
        phone.Tap("New Project");
        phone.Type("entry", "Dock Survey");
        // Type picker index 2 is stored as AppraiseNow, as the assertion below shows.
        phone.Pick("picker: (none)  items: 0:I&A", 2);
        // Choosing an account narrows the contact picker to that account's contacts, here a single
        // one.
        var narrowed = phone.Pick("Contoso Manufacturing", 1);
        Assert.Contains("items: 0:Ines Duarte\n", narrowed);
        phone.Pick("Ines Duarte", 0);
        phone.Do($"date {phone.Number("date")} 2027-01-15");
        phone.Pick("Ready for report", 3);
        var added = phone.Tap("Add");
        // The service gives the new project id 106.
        Assert.Contains("Project added successfully. Project ID: 106", added);
        Assert.Contains("(//Home)", phone.Do("ok"));

        var stored = StoredProjects().Single(p => p.ProjectId == 106);
        Assert.Equal(("Dock Survey", ProjectType.AppraiseNow, 2, 3, "Ready for report", new DateTime(2027, 1, 15)),
            (stored.Name, stored.Type, stored.AccountId, stored.PrimaryContactId, stored.Status, stored.ProjectDate));
        phone.Tap("Update Project");
        // The new project is not resale, so the switch must be toggled before it appears in the
        // list.
        phone.Do($"toggle {phone.Number("switch")}");
        Assert.Contains("106 - Dock Survey", phone.Shown);
        Assert.Contains("Project ID: 106\nName: Dock Survey", phone.Do("go //Inventory"));
    }

    [Fact]
    public void NewProject_WithoutNameAccountOrContact_ShowsMissingDataAndSendsNothing()
    {
        using var phone = new TestPhone();
        phone.Do("go //Home");
        phone.Tap("New Project");
        phone.Pick("Contoso Manufacturing", 0);
        phone.Pick("Maria Lopez", 0);
        Assert.Contains("Alert: Missing Data", phone.Tap("Add"));
        phone.Do("ok");
        phone.Type("entry", "Named");
        // Picking index -1 clears the contact again, so the second Add lacks a contact even though
        // the name is now filled in.
        phone.Do($"pick {phone.Number("Maria Lopez")} -1");
        Assert.Contains("Alert: Missing Data", phone.Tap("Add"));
        phone.Do("ok");
        // A count of five confirms that neither refused Add reached the service.
        Assert.Equal(5, StoredProjects().Count);
        Assert.Contains("(//Home)", phone.Tap("Cancel"));
    }

    [Fact]
    public void UpdateProject_FiltersByModeAndTextAndOpensTheChosenProject()
    {
        using var phone = new TestPhone();
        phone.Do("go //Home");
        var resale = phone.Tap("Update Project");
        // Update Project starts in resale mode, listing only resale projects.
        Assert.Contains("items: 0:101 - Harbor Warehouse Resale, 1:104 - Fabrikam Store Fixtures\n", resale);
        Assert.Contains("Please select a project", phone.Tap("Get Project"));
        phone.Do("ok");
        // Toggling shows the other types, ordered by status then id, hence 103 comes before 102.
        var inventory = phone.Do($"toggle {phone.Number("switch")}");
        Assert.Contains("items: 0:103 - Fabrikam Quick Look, 1:102 - Contoso Plant Appraisal\n", inventory);
        Assert.Contains("Record Count:\n2", inventory);
        // Typing in the combo narrows its items to those matching the text.
        Assert.Contains("items: 0:102 - Contoso Plant Appraisal\n", phone.Type("combo", "102"));
        phone.Pick("combo", 0);
        var detail = phone.Tap("Get Project");
        // The route shows the detail page pushed above the popup's route under Home.
        Assert.Contains("(//Home/GetProjectPopup/ProjectDetailPage)", detail);
        Assert.Contains("Project 102", detail);
        Assert.Contains("(//Home)", phone.Do("go //Home"));
    }

    [Fact]
    public void Inventory_SearchesByNameIdOrTypeAndOpensATappedProject()
    {
        using var phone = new TestPhone();
        Assert.Equal(4, phone.Do("go //Inventory").Split("Project ID:").Length - 1);
        // Search matches the type regardless of case.
        Assert.Equal(2, phone.Type("Search Projects", "RESALE").Split("Project ID:").Length - 1);
        // Search also matches part of an id.
        Assert.Contains("Project ID: 103", phone.Type("Search Projects", "03"));
        var detail = phone.Pick("list", 0);
        Assert.Contains("(//Inventory/ProjectDetailPage)", detail);
        Assert.Contains("Name: Fabrikam Quick Look", detail);
    }

    [Fact]
    public void Inventory_AndUpdateProject_SayWhenTheServiceRefusesTheProjectList()
    {
        using var phone = new TestPhone();
        phone.Do("go //Home");
        var records = AppData.ApiUrl;
        // Points the app at a path the service refuses with NotFound. The finally block restores
        // the address, so later tests, which run one at a time, see the working service.
        Environment.SetEnvironmentVariable("GARRABEX_API_URL", records + "closed/");
        try
        {
            Assert.Contains("Unable to load projects: NotFound", phone.Do("go //Inventory"));
            phone.Do("ok");
            phone.Do("go //Home");
            Assert.Contains("Unable to load projects.", phone.Tap("Update Project"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GARRABEX_API_URL", records);
        }
    }

    [Fact]
    public void LoadDataOnline_LeavesOutDeletedProjectsOrdersByStatusThenIdAndLinksAccountsAndContacts()
    {
        using var phone = new TestPhone();
        var vm = new ProjectViewModel(new HttpClient(), AppData.ProjectServiceEndpoint);
        vm.LoadDataOnline().GetAwaiter().GetResult();

        // The order follows status and then id, not id alone.
        Assert.Equal(new[] { 103, 101, 102, 104 }, vm.Projects.Select(p => p.ProjectId));
        var plant = vm.Projects.Single(p => p.ProjectId == 102);
        Assert.Equal(("Contoso Manufacturing", "Tom Baker", "tom.baker@contoso.example"), (plant.AccountName, plant.PrimaryContactName, plant.PrimaryContactEmail));
        // Accounts marked Deleted are dropped as well as deleted projects.
        Assert.DoesNotContain(vm.Accounts, a => a.Status == "Deleted");
        Assert.Contains(vm.AllContacts, c => c.Name == "Omar Haddad");
    }
}
