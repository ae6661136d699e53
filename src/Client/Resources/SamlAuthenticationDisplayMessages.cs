/*
 * Overrides the authentication-failure message with the SAML-specific text.
 */
namespace Shared.Client.Resources;

public class SamlAuthenticationDisplayMessages : AuthenticationDisplayMessages {
    public override string AuthenticationFailed => DisplayMessages.SamlFailed;
}
