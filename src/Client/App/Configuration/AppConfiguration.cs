using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.FIDO2;

namespace Shared.Client.App.Configuration;

/// <summary>
/// The platform's implementations that the logic factory and the sessions read. The start of each
/// platform builds one and hands it to the LogicFactory variant.
/// </summary>
public class AppConfiguration
{
    public AppConfiguration(ISettingsManager settingsManager, ISecureStorage secureStorage,
        IPlatformTools platformTools, ISystemInformationProvider systemInformationProvider,
        IShortcutHandler shortcutHandler, Fido2Handler fido2Handler,
        ExternalAuthenticationHandler externalAuthenticationHandler)
    {
        SettingsManager = settingsManager;
        SecureStorage = secureStorage;
        PlatformTools = platformTools;
        SystemInformationProvider = systemInformationProvider;
        ShortcutHandler = shortcutHandler;
        Fido2Handler = fido2Handler;
        ExternalAuthenticationHandler = externalAuthenticationHandler;
    }

    public ISettingsManager SettingsManager { get; }
    public ISecureStorage SecureStorage { get; }
    public IPlatformTools PlatformTools { get; }
    public ISystemInformationProvider SystemInformationProvider { get; }
    public IShortcutHandler ShortcutHandler { get; }
    public Fido2Handler Fido2Handler { get; }
    public ExternalAuthenticationHandler ExternalAuthenticationHandler { get; }

    /// <summary>
    /// How this platform starts device scripts, by file extension.
    /// </summary>
    public List<ScriptExtensionHandler> ScriptExtensionHandlers { get; init; } = [];

    /// <summary>
    /// Called once for the profile-creation controller API and once per session. The web client
    /// runs no device scripts, since the machine it runs on is not the user's device.
    /// </summary>
    public DeviceClaimsHandler CreateDeviceClaimsHandler(Setup setup, AppConfiguration appConfig, ClientType clientType)
    {
        IDeviceScriptHandler deviceScriptHandler = clientType == ClientType.Web
            ? new NullDeviceScriptHandler()
            : new DeviceScriptHandler(appConfig.SettingsManager, appConfig.ScriptExtensionHandlers);
        return new DeviceClaimsHandler(setup, appConfig.SystemInformationProvider,
            new DefaultOnDemandClaimProvider(), deviceScriptHandler, clientType);
    }
}
