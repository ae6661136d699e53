/*
 * Supplies the localized credentials-failure message, overridable per authentication type.
 */
namespace Shared.Client.Resources;

public class AuthenticationDisplayMessages {
    public virtual string AuthenticationFailed => DisplayMessages.CredentialsFailed;
}
