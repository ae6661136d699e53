using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.IdentityProviders;

public class CredentialProvider : IdentityProvider, IRememberMe
{
    public Credentials Credentials { get; set; }
    public bool RememberMe { get; set; }
}
