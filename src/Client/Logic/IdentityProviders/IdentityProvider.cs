using Shared.Client.App;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.IdentityProviders.Handler;

namespace Shared.Client.Logic.IdentityProviders;

public abstract class IdentityProvider
{
    public string Name { get; }
    public bool RequireUiAction { get; }

    public static IdentityProvider CreateDefaultProviderFromContract(ProviderNameObject providerDetails)
    {
        throw new NotImplementedException();
    }

    public string? CreateDistinguishedOnBoardingCookieKey()
    {
        throw new NotImplementedException();
    }

    public LoginContract CreateAuthenticationContract(DeviceInfo deviceInfo)
    {
        throw new NotImplementedException();
    }

    public void DiscardToken(bool flag = false)
    {
        throw new NotImplementedException();
    }

    public ProviderHandler CreateHandler(ProviderHandlerFactory factory, AppSettings appSettings, bool isRemedy)
    {
        throw new NotImplementedException();
    }
}
