/*
 * Code-behind for the home page that shows the signed-in user's name. Each time the page appears,
 * it gets a token silently and reads the display name and email from the ID token claims. If the
 * claims give no name, it calls Microsoft Graph's /me endpoint instead. The result goes to the
 * label, the bound Username property and the shared AppData singleton, and two button handlers
 * navigate to project routes.
 */
#nullable disable
using GarraBex.MSALClient;
using Microsoft.Identity.Client;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace GarraBex.Views;

public partial class Home : ContentPage
{
    public string Username { get; set; }
    /// <summary>
    /// A placeholder shown until a signed-in principal's claim values replace it.
    /// </summary>
    public IEnumerable<string> IdTokenClaims { get; set; } = new string[] { "No claims found in ID token" };
    private sealed record GraphUser(string displayName, string mail, string userPrincipalName);

    public Home()
    {
        InitializeComponent();
        // The page is its own binding source, so XAML bindings to Username read this instance.
        this.BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Fire-and-forget, each time the page appears, so that it greets whoever is signed in now
        // (Shell keeps the page across sign-ins). Failures are handled inside SetViewDataAsync,
        // since a discarded task's exception would go unobserved.
        _ = SetViewDataAsync();
    }

    private async Task SetViewDataAsync()
    {
        try
        {
            var accessToken = await PublicClientSingleton.Instance.AcquireTokenSilentAsync();
            var principal = PublicClientSingleton.Instance.MSALClientHelper.AuthResult?.ClaimsPrincipal;

            if (principal != null)
            {
                IdTokenClaims = principal.Claims.Select(c => c.Value);

                var displayName =
                    principal.FindFirst("name")?.Value
                    ?? principal.FindFirst("preferred_username")?.Value
                    ?? principal.FindFirst("emails")?.Value
                    ?? principal.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value
                    ?? principal.Identity?.Name;

                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    Username = displayName;
                    UsernameLabel.Text = displayName;
                    AppData.Instance.Username = displayName;
                    OnPropertyChanged(nameof(Username));
                }

                // A missing email claim leaves the AppData value from an earlier run unchanged.
                var email = principal.FindFirst("preferred_username")?.Value
                            ?? principal.FindFirst("emails")?.Value;

                if (!string.IsNullOrWhiteSpace(email))
                {
                    AppData.Instance.EmailAddress = email;
                }
            }

            // Graph is queried only when no name has been set, now or on an earlier appearance,
            // and a token exists.
            if (string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(accessToken))
            {
                try
                {
                    using var http = new HttpClient();
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    var me = await http.GetFromJsonAsync<GraphUser>("https://graph.microsoft.com/v1.0/me?$select=displayName,mail,userPrincipalName");
                    var displayName = me?.displayName ?? me?.userPrincipalName ?? me?.mail;
                    if (!string.IsNullOrWhiteSpace(displayName))
                    {
                        Username = displayName;
                        UsernameLabel.Text = displayName;
                        AppData.Instance.Username = displayName;
                        // Prefers mail, then userPrincipalName, and otherwise keeps the stored
                        // address.
                        AppData.Instance.EmailAddress = me?.mail ?? me?.userPrincipalName ?? AppData.Instance.EmailAddress;
                        OnPropertyChanged(nameof(Username));
                    }
                }
                catch (Exception)
                {
                    // Ignore profile lookup failures.
                }
            }
        }
        catch (MsalUiRequiredException)
        {
            // A silent token request that needs user interaction sends the user to the claimsview
            // route.
            await Shell.Current.GoToAsync("//claimsview");
        }
        catch (Exception)
        {
            // Ignore silent token/profile issues on the home page.
        }
    }

    private async void AddProject_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The mode=update query value is passed to the AddProject route.
            await Shell.Current.GoToAsync("AddProject?mode=update");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Navigation failed: " + ex.Message);
        }
    }

    private async void OnProjectUpdateClicked(object sender, EventArgs e)
    {
        try
        {
             await Shell.Current.GoToAsync("GetProjectPopup"); 
        }
        catch (Exception ex)
        {
            // Failures are shown to the user in a dialog rather than only written to the console.
            await Application.Current.MainPage.DisplayAlert("Error", "Error opening page: " + ex.Message, "OK");
        }
    }
}
