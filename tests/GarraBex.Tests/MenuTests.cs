/*
 * Drives the app through a test phone to check two things: each item on the More page navigates to
 * its route, and the links on the sign-in screen, More page and Settings hand their addresses to
 * the phone's launcher in the order they were tapped.
 */
using Xunit;

public class MenuTests
{
    [Fact]
    public void MorePage_EachItemReachesItsPage()
    {
        using var phone = new TestPhone();
        foreach (var (item, page) in new[] { ("(Home)", "(//Home)"), ("(Inventory)", "(//Inventory)"), ("(Projects)", "(//MorePage/AddProject)"), ("(Settings)", "(//MorePage/Settings)") })
        {
            // Returns to the More page before each tap, because a tap navigates away from it.
            phone.Do("go //MorePage");
            Assert.Contains(page, phone.Tap(item));
        }
    }

    [Fact]
    public void Links_OpenTheirAddressesThroughThePhonesLauncher()
    {
        using var phone = new TestPhone();
        phone.Tap("Forget Password");
        phone.Tap("Contact Us");
        phone.Do("go //MorePage");
        phone.Tap("Contact Us");
        phone.Tap("Settings");
        phone.Tap("Forget Password");
        Assert.Equal(new[]
        {
            "https://passwordreset.microsoftonline.com/", "https://www.northwind.example/contact.php",
            "https://www.contoso-holdings.example/contact.php", "https://passwordreset.microsoftonline.com/"
        }, phone.Phone.Launcher.Opened.Select(u => u.ToString()));
    }
}
