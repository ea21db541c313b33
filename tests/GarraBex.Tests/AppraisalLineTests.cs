using GarraBex;
using GarraBex.Models;
using Telerik.Maui.Controls;
using Xunit;

public class AppraisalLineTests
{
    private static List<AppraisalLine> StoredLines() => TestPhone.Stored(102).AppraisalLines;

    private static TestPhone OpenDataEntry()
    {
        var phone = new TestPhone();
        // The locks are shared app state; clearing them keeps one test's locked fields from
        // carrying into the next.
        AppData.Instance.DataEntryLocks.RoomLocked = AppData.Instance.DataEntryLocks.DescriptionLocked = false;
        phone.Do("go ProjectDetailPage?projectId=102&mode=inventory");
        // Tab 2 is Data Entry; tab 1 lists the stored lines.
        phone.Pick("tabs", 2);
        return phone;
    }

    [Fact]
    public void TappingALine_OpensDataEntryWithItsFields()
    {
        using var phone = OpenDataEntry();
        phone.Pick("tabs", 1);
        var entry = phone.Pick("list", 2);
        Assert.Contains("*Data Entry*", entry);
        Assert.Contains("Current line: 3", entry);
        Assert.Contains("combo \"Room\": Lobby ", entry);
        Assert.Contains("combo \"Description\": Office Chair ", entry);
        Assert.Contains("combo \"Manufacturer\": Herman Miller ", entry);
        Assert.Contains("combo \"Model\": Aeron ", entry);
    }

    [Fact]
    public void SaveLine_PostsANewLineKeepingLockedFields_AndPutsAnEditedOne()
    {
        using var phone = OpenDataEntry();
        // Item 0 is an empty entry ahead of the stored descriptions.
        Assert.Contains("combo \"Description\":   (shut) items: 0:, 1:Forklift, 2:Office Chair, 3:Desk\n", phone.Shown);
        Assert.Contains("items: 0:, 1:Toyota, 2:Herman Miller, 3:Steelcase, 4:NA\n", phone.Shown);
        phone.Type("combo \"Room\"", "Room 1");
        phone.Do("toggle 3");
        phone.Type("combo \"Description\"", "chair");
        // The typed "chair" filters the items, so index 0 is Office Chair, the only match.
        phone.Pick("combo \"Description\"", 0);
        // With nothing typed the list is unfiltered, so index 3 is Steelcase.
        phone.Pick("combo \"Manufacturer\"", 3);
        phone.Type("combo \"Model\"", "Leap");
        var next = phone.Tap("Save Line");
        Assert.Contains("Current line: 4", next);
        Assert.Contains("combo \"Room\": Room 1 ", next);
        Assert.Contains("combo \"Description\":   ", next);
        Assert.Contains("combo \"Model\":   ", next);
        // The seed has three lines for project 102, so the new line gets id 4.
        var added = StoredLines().Single(l => l.AppraisalLineId == 4);
        Assert.Equal(("Room 1", "Office Chair", "Steelcase", "Leap"), (added.Location, added.Description, added.Manufacturer, added.Model));

        phone.Pick("tabs", 1);
        phone.Pick("list", 0);
        phone.Type("combo \"Model\"", "8FGU30");
        phone.Tap("Save Line");
        Assert.Contains("  1 | Room 1 | Forklift | Toyota | 8FGU30", phone.Pick("tabs", 1));
        // Still four lines: saving an existing line replaces it instead of adding one.
        Assert.Equal(4, StoredLines().Count);
    }

    [Fact]
    public void DropDowns_OpenOnlyOnTheDataEntryTabAndNotWhileTheyShowNA()
    {
        using var phone = OpenDataEntry();
        phone.Pick("tabs", 1);
        phone.Pick("list", 1);
        Assert.Contains("combo \"Manufacturer\": NA  (shut)", phone.Tap("combo \"Manufacturer\""));
        Assert.Contains("combo \"Model\": NA  (shut)", phone.Tap("combo \"Model\""));
        Assert.Contains("combo \"Description\": Desk  (open)", phone.Tap("combo \"Description\""));

        phone.Pick("tabs", 0);
        // Controls belong to the UI thread, so they are set there; away from Data Entry the open
        // is undone.
        var stayedShut = phone.Phone.OnUiThread(() =>
        {
            var combo = Phone.Screen.TopPage!.FindByName<RadComboBox>("ManufacturerComboBox");
            combo.Text = "Toyota";
            combo.IsDropDownOpen = true;
            return !combo.IsDropDownOpen;
        });
        Assert.True(stayedShut);
    }

    [Fact]
    public void DuplicateRoom_CopiesTheRoomsLinesIntoTheNextRoom_AndRefusesAnEmptyRoom()
    {
        using var phone = OpenDataEntry();
        phone.Type("combo \"Room\"", "Room 1");
        phone.Tap("Duplicate Room");
        // No target room is entered yet, so duplication fails and nothing is stored.
        Assert.Contains("Error during duplication: Enter the room to copy the lines into.", phone.Tap("Duplicate"));
        Assert.Equal(3, StoredLines().Count);
        phone.Type("entry \"Room\"", "Room 2");
        var back = phone.Tap("Duplicate");
        Assert.Contains("items: 0:Room 1, 1:Lobby, 2:Room 2\n", back);
        var lines = phone.Pick("tabs", 1);
        // Room 1 held two seeded lines; their copies get ids 4 and 5.
        Assert.Contains("  4 | Room 2 | Forklift | Toyota | 8FGU25", lines);
        Assert.Contains("  5 | Room 2 | Desk | NA | NA", lines);

        phone.Pick("tabs", 2);
        phone.Tap("Duplicate Room");
        // Cancel goes back to Data Entry without copying, so the count stays 5.
        Assert.Contains("*Data Entry*", phone.Tap("Cancel"));
        Assert.Equal(5, StoredLines().Count);
    }
}
