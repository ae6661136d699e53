using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders;

/// <summary>
/// A way to sign in at the controller, by its name there. Each kind fills the authentication
/// request with what it proves the user by.
/// </summary>
public abstract class IdentityProvider
{
    public string Name { get; init; } = "";

    /// <summary>
    /// True when signing in again needs the user (a browser sign-in), so an expired sign-in is
    /// renewed through a prompt rather than silently.
    /// </summary>
    public virtual bool RequireUiAction => false;

    /// <summary>
    /// The user the provider signs in, once known; it keys the on-boarding cookie.
    /// </summary>
    protected virtual string? UserName => null;

    /// <summary>
    /// The kind comes from the controller's "type": "Credentials", "Saml", "Oidc" or
    /// "Certificate". Any other kind is not one this client can sign in with.
    /// </summary>
    public static IdentityProvider CreateDefaultProviderFromContract(ProviderNameObject providerDetails)
    {
        switch (providerDetails.Type)
        {
            case "Credentials":
                return new CredentialProvider { Name = providerDetails.Name! };
            case "Saml":
                return new SamlProvider { Name = providerDetails.Name!, RedirectUrl = providerDetails.RedirectUrl };
            case "Oidc":
                var oidcProvider = new OidcProvider { Name = providerDetails.Name! };
                oidcProvider.UpdateDetails(providerDetails);
                return oidcProvider;
            case "Certificate":
                return new CertificateProvider { Name = providerDetails.Name! };
            default:
                throw new ErrorMessageException(DisplayMessages.InvalidIdentityProvider);
        }
    }

    /// <summary>
    /// Null while the user is not known yet.
    /// </summary>
    public string? CreateDistinguishedOnBoardingCookieKey() => UserName;

    public virtual LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        return new LoginContract { ProviderName = Name, DeviceId = deviceInfo.DeviceId };
    }

    /// <summary>
    /// Drops the sign-in token the provider holds, and with discardRefreshToken its refresh token too. A
    /// provider that holds none has nothing to drop.
    /// </summary>
    public virtual void DiscardToken(bool discardRefreshToken = false)
    {
    }

    /// <summary>
    /// The handler that renews this provider's sign-in and asks for it again in a remedy.
    /// </summary>
    public abstract ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy);
}
