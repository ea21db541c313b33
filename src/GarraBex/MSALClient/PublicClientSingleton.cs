using System.Text.Json;

namespace GarraBex.MSALClient
{
    /// <summary>
    /// The one MSAL client of the app, set up from the appsettings.json shipped with it.
    /// </summary>
    public class PublicClientSingleton
    {
        public static PublicClientSingleton Instance { get; } = new PublicClientSingleton();

        private readonly string[] _scopes;

        private PublicClientSingleton()
        {
            using var stream = typeof(PublicClientSingleton).Assembly.GetManifestResourceStream("GarraBex.appsettings.json")!;
            var azureAd = JsonDocument.Parse(stream).RootElement.GetProperty("AzureAd");
            _scopes = azureAd.GetProperty("Scopes").EnumerateArray().Select(s => s.GetString()!).ToArray();
            MSALClientHelper = new MSALClientHelper(
                azureAd.GetProperty("ClientId").GetString()!,
                azureAd.GetProperty("TenantId").GetString()!,
                azureAd.GetProperty("RedirectUri").GetString()!);
        }

        public MSALClientHelper MSALClientHelper { get; }

        public string[] GetScopes() => _scopes;

        /// <summary>
        /// Signs the cached account in without asking; null when nobody is cached. A cached
        /// account that can no longer be signed in silently throws MsalUiRequiredException.
        /// </summary>
        public async Task<string?> AcquireTokenSilentAsync()
        {
            var account = await MSALClientHelper.FetchSignedInUserFromCache();
            if (account == null)
                return null;
            MSALClientHelper.AuthResult = await MSALClientHelper.PublicClientApplication!
                .AcquireTokenSilent(_scopes, account).ExecuteAsync();
            return MSALClientHelper.AuthResult.AccessToken;
        }

        /// <summary>Removes every account from the cache, so the next silent sign-in fails.</summary>
        public async Task SignOutAsync()
        {
            await MSALClientHelper.InitializePublicClientAppAsync();
            foreach (var account in await MSALClientHelper.PublicClientApplication!.GetAccountsAsync())
                await MSALClientHelper.PublicClientApplication.RemoveAsync(account);
            MSALClientHelper.AuthResult = null;
        }
    }
}
