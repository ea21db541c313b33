/*
 * Checks the project detail page against the records service. It covers how the page shows a
 * project and its lines, how it reports a project the service does not hold, and the two ways of
 * editing: in place on the page and in the Edit Info popup. Each save is verified by reading the
 * project back from the service. Typed statuses are checked to be normalized to a listed value or
 * to fall back to Open.
 */
using CommunityToolkit.Maui.Extensions;
using GarraBex;
using GarraBex.Models;
using GarraBex.Views;
using Xunit;

public class ProjectDetailTests
{
    private static TestPhone OpenProject(int id)
    {
        var phone = new TestPhone();
        phone.Do($"go ProjectDetailPage?projectId={id}&mode=inventory");
        return phone;
    }

    [Fact]
    public void OpenProject_ShowsItsFieldsAndListsItsLines()
    {
        using var phone = OpenProject(102);
        Assert.Contains("Project 102\nName: Contoso Plant Appraisal\nType: Appraisal\nAccount: Contoso Manufacturing\nContact: Tom Baker\nStatus: Appraisal\nDate: 2026-11-15", phone.Shown);
        var lines = phone.Pick("tabs", 1);
        Assert.Contains("  3 | Lobby | Office Chair | Herman Miller | Aeron", lines);
        Assert.Contains("Room 1\nDesk\nPhotos: 0", lines);
    }

    [Fact]
    public void OpenProject_ThatTheServiceDoesNotHold_SaysSo_AndKeepsNothingOfAnEarlierProject()
    {
        using var phone = OpenProject(999);
        Assert.Contains("Unable to load project 999: Response status code does not indicate success: 404", phone.Shown);

        // A view model used on its own shows that a failed load clears the project and status
        // loaded before, rather than leaving them in place.
        var vm = new ProjectViewModel(new HttpClient(), AppData.ProjectServiceEndpoint);
        vm.LoadProjectById(102).GetAwaiter().GetResult();
        Assert.Throws<HttpRequestException>(() => vm.LoadProjectById(999).GetAwaiter().GetResult());
        Assert.Equal((null, ""), (vm.Project, vm.ProjectStatus));
    }

    [Fact]
    public void EditInPlace_SavesTheNormalizedStatusAndReloads()
    {
        using var phone = OpenProject(102);
        phone.Tap("Edit");
        phone.Type("Contoso Plant Appraisal", "Plant 2027");
        // The status entry has an empty label; the mixed-case input is stored as the listed
        // status, spelled Ready for report.
        phone.Type("entry \"\": Appraisal", "ready for REPORT");
        Assert.Contains("Project updated.", phone.Tap("Save"));
        var shown = phone.Do("ok");
        Assert.Contains("Name: Plant 2027", shown);
        // After saving, the page leaves edit mode, so no Save button remains.
        Assert.DoesNotContain("(Save)", shown);
        Assert.Equal(("Plant 2027", "Ready for report"), (TestPhone.Stored(102).Name, TestPhone.Stored(102).Status));

        phone.Tap("Edit");
        // A status that is not on the list is stored as Open.
        phone.Type("entry \"\": Ready for report", "no such status");
        phone.Tap("Save");
        Assert.Equal("Open", TestPhone.Stored(102).Status);
    }

    [Fact]
    public void EditInPlace_WithABlankAccountOrContact_SendsNothing_AndCancelReloads()
    {
        using var phone = OpenProject(103);
        phone.Tap("Edit");
        phone.Type("Fabrikam Quick Look", "Renamed");
        // A blank contact, even a single space, blocks the save, and nothing reaches the service.
        phone.Type("Ines Duarte", " ");
        Assert.Contains("Account and Contact are required.", phone.Tap("Save"));
        phone.Do("ok");
        Assert.Equal("Fabrikam Quick Look", TestPhone.Stored(103).Name);

        // Cancel reloads from the service, so the unsaved rename is discarded.
        var reloaded = phone.Tap("Cancel");
        Assert.Contains("Name: Fabrikam Quick Look", reloaded);
        Assert.Contains("Contact: Ines Duarte", reloaded);
    }

    [Fact]
    public void EditInfo_SavesNameDateTypeAndStatusThenTheOpenedPageReloads()
    {
        using var phone = OpenProject(103);
        phone.Tap("Edit Info");
        phone.Type("Fabrikam Quick Look", "Quick Look B");
        phone.Do($"date {phone.Number("date")} 2027-02-03");
        // Type picker index 1 selects Resale, as the stored type confirms.
        phone.Pick("picker", 1);
        // An unknown status typed here is saved as Open.
        phone.Type("AppraiseNow Project", "bogus");
        var page = phone.Tap("Save");
        Assert.Contains("Name: Quick Look B\nType: Resale\nAccount: Fabrikam Retail\nContact: Ines Duarte\nStatus: Open\nDate: 2027-02-03", page);
        var stored = TestPhone.Stored(103);
        Assert.Equal(("Quick Look B", ProjectType.Resale, "Open", new DateTime(2027, 2, 3)), (stored.Name, stored.Type, stored.Status, stored.ProjectDate));

        phone.Tap("Edit Info");
        phone.Type("Quick Look B", "Not kept");
        Assert.Contains("Name: Quick Look B", phone.Tap("Cancel"));
        Assert.Equal("Quick Look B", TestPhone.Stored(103).Name);
    }

    [Fact]
    public void EditInfo_KeepsAListedStatusAsTyped_AndStaysOpenWithTheServersAnswerWhenRefused()
    {
        using var phone = OpenProject(103);
        // Shows the popup on the UI thread for a project id the service does not have, so its save
        // is refused.
        phone.Phone.OnUiThread(() => Phone.Screen.TopPage!.ShowPopupAsync(new ProjectEditPopup(
            new Project { ProjectId = 999, Name = "Gone", Status = "open" }, new HttpClient(), AppData.ProjectServiceEndpoint)));
        phone.Do("screen");
        var refused = phone.Tap("Save");
        Assert.Contains("Save failed: \"No project 999.\"", refused);
        // The lowercase listed status stays as typed rather than being rewritten.
        Assert.Contains("entry \"\": open", refused);
        // After the alert is dismissed, the popup is still open.
        Assert.Contains("Edit Project", phone.Do("ok"));
    }
}
