using System.Collections.Specialized;
using Shared.Client.Logic;

namespace Shared.Client.Service;

/// <summary>
/// Receives the SAMLResponse that the identity provider's page posts to
/// http://localhost:29001/saml.
/// </summary>
public class SamlService : AuthenticationService
{
    public SamlService(bool autoAuth) : base(autoAuth, "/saml")
    {
    }

    public event Func<SamlTokenContract, Task>? OnSamlTokenReceivedAsync;

    protected override string? Receive(NameValueCollection form) => form["SAMLResponse"];

    protected override Task HandOnAsync(string received) =>
        OnSamlTokenReceivedAsync.InvokeAsync(new SamlTokenContract { SAMLResponse = received });
}
