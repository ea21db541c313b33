/*
 * Checks that a fresh phone with no cached account opens on MainView with its Sign In button.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void WithNobodySignedIn_TheAppStartsOnMainView()
    {
        using var phone = new TestPhone();
        Assert.Contains("(//MainView)", phone.Shown);
        Assert.Contains("Click Sign In to gain access", phone.Shown);
        Assert.Contains("(Sign In)", phone.Shown);
    }
}
