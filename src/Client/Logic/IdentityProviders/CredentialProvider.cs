/*
 * Carries a username and password into the login contract, on top of the provider name and device
 * id that the base sets. It renews through a CredentialHandler built directly on this provider.
 */
using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.IdentityProviders.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.IdentityProviders;

/// <summary>
/// Signs in with a username and password, which the login handler puts here.
/// </summary>
public class CredentialProvider : IdentityProvider, IRememberMe
{
    public Credentials Credentials { get; set; }
    public bool RememberMe { get; set; }

    /// <summary>
    /// Null while no credentials are set, which also leaves the on-boarding cookie key null.
    /// </summary>
    protected override string? UserName => Credentials?.Username;

    public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        var contract = base.CreateAuthenticationContract(deviceInfo);
        contract.Username = Credentials?.Username;
        contract.Password = Credentials?.Password;
        return contract;
    }

    public override ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy)
    {
        // The factory, the settings and the remedy flag play no part here.
        return new CredentialHandler(this);
    }
}
