using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.FIDO2;

namespace Shared.Client.App.Configuration;

public class AppConfiguration
{
    public ISettingsManager SettingsManager { get; }
    public ISecureStorage SecureStorage { get; }
    public IPlatformTools PlatformTools { get; }
    public ISystemInformationProvider SystemInformationProvider { get; }
    public IShortcutHandler ShortcutHandler { get; }
    public Fido2Handler Fido2Handler { get; }
    public ExternalAuthenticationHandler ExternalAuthenticationHandler { get; }

    public DeviceClaimsHandler CreateDeviceClaimsHandler(Setup setup, AppConfiguration appConfig, ClientType clientType)
    {
        throw new NotImplementedException();
    }
}
