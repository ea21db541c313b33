/*
 * Fetches a token silently and shows the ID token's claim values, in order, in up to twelve
 * labels, copying two positions into shared app data. Back-button presses are swallowed, so the
 * page cannot be left that way.
 */
using System.Security.Claims;
using GarraBex.MSALClient;
using Microsoft.Maui.Devices;
using Microsoft.Identity.Client;


namespace GarraBex.Views;

public partial class ClaimsView : ContentPage
{
    public IEnumerable<string> IdTokenClaims { get; set; } = new[] { "No claims found in ID token" };



    public ClaimsView()
	{
        BindingContext = this;

        InitializeComponent();
       
        // Not awaited, so the page is built first and the labels fill in after the token call
        // finishes.
        SetViewDataAsync();
    }

    private async Task SetViewDataAsync()
    {
        try
        {
            await PublicClientSingleton.Instance.AcquireTokenSilentAsync();
            IdTokenClaims = PublicClientSingleton.Instance.MSALClientHelper.AuthResult.ClaimsPrincipal.Claims.Select(c => c.Value);
           
            // Claims go by position: with five claims, labels one to five change and the rest stay
            // unchanged.
            List<string> tokens = IdTokenClaims.ToList();
            if (tokens.Count > 0)
                ClaimLabel1.Text = tokens[0];
            
            if (tokens.Count > 1)
                ClaimLabel2.Text = tokens[1];

            if (tokens.Count > 2)
                ClaimLabel3.Text = tokens[2];

            if (tokens.Count > 3)
                ClaimLabel4.Text = tokens[3];

            if (tokens.Count > 4)
                ClaimLabel5.Text = tokens[4];

            if (tokens.Count > 5)
                ClaimLabel6.Text= tokens[5];

            if (tokens.Count > 6)
                ClaimLabel7.Text = tokens[6];

            if (tokens.Count >7)
                ClaimLabel8.Text = tokens[7];

            if (tokens.Count > 8)
                ClaimLabel9.Text = tokens[8];

            if (tokens.Count > 9)
                ClaimLabel10.Text = tokens[9];

            if (tokens.Count > 10)
                ClaimLabel11.Text = tokens[10];

            if (tokens.Count >11)
                ClaimLabel12.Text = tokens[11];

            // Positions 5 and 7 become username and email; with fewer claims these are left as
            // they were.
            if (tokens.Count > 5)
                AppData.Instance.Username = tokens[5];
            if (tokens.Count > 7)
                AppData.Instance.EmailAddress = tokens[7];
        }
        catch (MsalUiRequiredException ex)
        {
            // When silent acquisition needs user interaction, navigation goes to the claimsview
            // route instead.
            await Shell.Current.GoToAsync("//claimsview");
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Return true to prevent the back action
        return true;
        
    }
   
}
