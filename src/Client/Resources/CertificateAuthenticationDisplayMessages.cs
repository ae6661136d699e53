/*
 * Overrides the authentication-failure message with the certificate-specific text.
 */
namespace Shared.Client.Resources;

public class CertificateAuthenticationDisplayMessages : AuthenticationDisplayMessages {
    public override string AuthenticationFailed => DisplayMessages.CertificateFailed;
}
