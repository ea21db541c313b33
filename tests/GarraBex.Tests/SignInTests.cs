/*
 * Checks sign-in and sign-out through the test phone. The name and email entered at the sign-in
 * prompts become the greeting on Home and the app's stored username and email. A restart on the
 * same preferences and token cache skips MainView, and signing out empties the token cache and
 * disables the menu.
 */
using GarraBex;
using GarraBex.MSALClient;
using Xunit;

public class SignInTests
{
    private static string SignIn(TestPhone phone, string name = "Ana Ruiz", string email = "ana@example.com")
    {
        phone.Tap("Sign In");
        // The next two inputs answer the sign-in prompts, name first and then email.
        phone.Do(name);
        return phone.Do(email);
    }

    [Fact]
    public void SignIn_GreetsThePersonOnHomeAndKeepsTheirNameAndEmail()
    {
        using var phone = new TestPhone();
        var home = SignIn(phone);
        Assert.Contains("(//Home)", home);
        Assert.Contains("Welcome, \nAna Ruiz", home);
        Assert.Equal("Ana Ruiz", AppData.Instance.Username);
        Assert.Equal("ana@example.com", AppData.Instance.EmailAddress);
    }

    [Fact]
    public void Start_WithACachedAccount_GoesStraightToHome()
    {
        using var phone = new TestPhone();
        SignIn(phone);
        var home = phone.Restart();
        Assert.Contains("(//Home)", home);
        Assert.Contains("Welcome, \nAna Ruiz", home);
    }

    [Fact]
    public void ClaimsView_ShowsTheTokenClaimsAndStoresNameAndEmailByPosition()
    {
        using var phone = new TestPhone();
        SignIn(phone, "Carla Gomez", "carla@example.com");
        // Clears the stored values so the claims view must restore them from the token's claims.
        AppData.Instance.Username = AppData.Instance.EmailAddress = null;
        var claims = phone.Do("go //claimsview");
        Assert.Contains("Carla Gomez", claims);
        Assert.Contains("carla@example.com", claims);
        Assert.Equal("Carla Gomez", AppData.Instance.Username);
        Assert.Equal("carla@example.com", AppData.Instance.EmailAddress);
    }

    [Fact]
    public void SignOut_RemovesTheAccountAndShutsTheMenu_ThenHomeGreetsWhoeverSignsInNext()
    {
        using var phone = new TestPhone();
        SignIn(phone);
        phone.Do("go //MorePage");
        Assert.Contains("(//MainView)", phone.Tap("Sign Out"));
        // A silent token request returns null once the account is removed.
        Assert.Null(PublicClientSingleton.Instance.AcquireTokenSilentAsync().GetAwaiter().GetResult());
        Assert.Equal("The menu is disabled.", phone.Do("menu"));
        Assert.Contains("Welcome, \nBo Li", SignIn(phone, "Bo Li", "bo@example.com"));
    }
}
