using System.Collections.Specialized;
using Shared.Client.Logic;
using Shared.Debug;

namespace Shared.Client.Service;

/// <summary>
/// Receives the authorization code that the OpenID Connect provider redirects the browser with, at
/// http://localhost:29001/oidc.
/// </summary>
public class OidcService : AuthenticationService
{
    public OidcService(bool autoAuth) : base(autoAuth, "/oidc")
    {
    }

    public event Func<string, Task>? OnAuthCodeReceivedAsync;

    protected override string? Receive(NameValueCollection form)
    {
        if (form["error"] is { } error)
        {
            Log.Warn($"The OIDC provider refused the sign-in: {error} {form["error_description"]}");
        }
        return form["code"];
    }

    protected override Task HandOnAsync(string received) => OnAuthCodeReceivedAsync.InvokeAsync(received);
}
