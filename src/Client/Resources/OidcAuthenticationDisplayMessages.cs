/*
 * Overrides the authentication-failure message with the OIDC-specific text.
 */
namespace Shared.Client.Resources;

public class OidcAuthenticationDisplayMessages : AuthenticationDisplayMessages {
    public override string AuthenticationFailed => DisplayMessages.OidcFailed;
}
