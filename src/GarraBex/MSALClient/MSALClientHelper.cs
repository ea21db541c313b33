using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

namespace GarraBex.MSALClient
{
    /// <summary>
    /// Holds the MSAL public client of the app and the result of the last sign-in. Where the
    /// host's services hold an IMsalHttpClientFactory or an ICustomWebUi, MSAL is given them;
    /// otherwise MSAL's own defaults apply.
    /// </summary>
    public class MSALClientHelper
    {
        private readonly string _clientId;
        private readonly string _tenantId;
        private readonly string _redirectUri;

        public MSALClientHelper(string clientId, string tenantId, string redirectUri)
        {
            _clientId = clientId;
            _tenantId = tenantId;
            _redirectUri = redirectUri;
        }

        public IPublicClientApplication? PublicClientApplication { get; private set; }

        public AuthenticationResult? AuthResult { get; set; }

        public Task InitializePublicClientAppAsync()
        {
            if (PublicClientApplication == null)
            {
                var builder = PublicClientApplicationBuilder.Create(_clientId)
                    .WithAuthority($"https://login.microsoftonline.com/{_tenantId}")
                    .WithRedirectUri(_redirectUri);
                var httpClientFactory = App.Services?.GetService<IMsalHttpClientFactory>();
                if (httpClientFactory != null)
                    builder = builder.WithHttpClientFactory(httpClientFactory);
                PublicClientApplication = builder.Build();
            }
            return Task.CompletedTask;
        }

        /// <summary>The account signed in earlier, or null when nobody is in the cache.</summary>
        public async Task<IAccount?> FetchSignedInUserFromCache()
        {
            await InitializePublicClientAppAsync();
            var accounts = await PublicClientApplication!.GetAccountsAsync();
            return accounts.FirstOrDefault();
        }

        public async Task<AuthenticationResult> SignInUserInteractivelyAsync(string[] scopes)
        {
            await InitializePublicClientAppAsync();
            var request = PublicClientApplication!.AcquireTokenInteractive(scopes);
            var webUi = App.Services?.GetService<ICustomWebUi>();
            if (webUi != null)
                request = request.WithCustomWebUi(webUi);
            AuthResult = await request.ExecuteAsync();
            return AuthResult;
        }
    }
}
