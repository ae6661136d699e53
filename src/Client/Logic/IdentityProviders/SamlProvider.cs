using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.IdentityProviders.Handler;

namespace Shared.Client.Logic.IdentityProviders;

/// <summary>
/// Signs in with the SAMLResponse the identity provider posted back through the browser; the
/// controller's sign-in page is RedirectUrl.
/// </summary>
public class SamlProvider : IdentityProvider
{
    public string? Token { get; set; }
    public string? RedirectUrl { get; set; }
    public string? Username { get; set; }

    public override bool RequireUiAction => true;

    protected override string? UserName => Username;

    public override LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        var contract = base.CreateAuthenticationContract(deviceInfo);
        contract.Username = Username;
        contract.SamlResponse = Token;
        return contract;
    }

    /// <summary>
    /// A SAMLResponse is good for one sign-in only.
    /// </summary>
    public override void DiscardToken(bool discardRefreshToken = false)
    {
        Token = null;
    }

    public override ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy)
    {
        return factory.CreateSamlHandler(this, appSettings.AutoSaml, isRemedy);
    }
}
