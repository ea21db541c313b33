// Stand-in for Microsoft Entra's sign-in page: MSAL shows it through ICustomWebUi, and it asks
// the person at the phone's console for a name and an e-mail address (an empty name is asked
// again). The answer goes back to MSAL as an authorization code for EntraStandIn.
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using Microsoft.Identity.Client.Extensibility;

namespace SignIn;

public sealed class SignInPage(Func<string, Task<string?>> ask) : ICustomWebUi
{
    public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
    {
        string? name;
        do
            name = (await ask("Sign in - your name:"))?.Trim();
        while (string.IsNullOrEmpty(name));
        var email = (await ask("Sign in - your e-mail:"))?.Trim();

        var code = EntraStandIn.Encode(Encoding.UTF8.GetBytes(new JsonObject { ["name"] = name, ["email"] = email }.ToJsonString()));
        var state = HttpUtility.ParseQueryString(authorizationUri.Query)["state"];
        return new Uri($"{redirectUri}?code={code}&state={Uri.EscapeDataString(state ?? "")}");
    }
}
