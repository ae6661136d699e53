/*
 * Wires up the client logic object graph for one client variant and hands out the business logic
 * built on it. The private constructor creates the setup, a profile-creation controller API path,
 * the status provider and a session logic factory. It then links objects that depend on each
 * other: the status provider goes to the external authentication handler, and later it receives
 * the session collection logic. Proxy, Mobile, Web and the public constructor only choose the
 * client type, the update logic and how VPN drivers are created.
 */
using System;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;
using Shared.Service.Interfaces;

namespace Shared.Client.Logic.Factory;

public class LogicFactory
{
    public readonly EmpowerLiveAppFactory EmpowerLiveAppFactory;
    public readonly StatusProvider StatusProvider;
    public readonly OverrideSrcIpProvider OverrideSrcIpProvider;

    public Os OsInformation => _appConfig.SystemInformationProvider.OsInformation;

    public static LogicFactory Proxy(AppConfiguration appConfig,
        Func<IVpnDriver> createVpnDriver,
        IVersionUpdateLogic versionUpdateLogic)
    {
        // Proxy builds use the Lite client type, and the caller supplies both the driver factory
        // and real update logic.
        return new LogicFactory(appConfig, createVpnDriver, versionUpdateLogic, ClientType.Lite);
    }

    public static LogicFactory Mobile(AppConfiguration appConfig,
        Func<IVpnDriver> createVpnDriver)
    {
        // Mobile builds use the Full client type, but with a no-op update logic instead of a
        // caller-supplied one.
        return new LogicFactory(appConfig, createVpnDriver, new NullVersionUpdateLogic(),
            ClientType.Full);
    }

    public static LogicFactory Web(AppConfiguration appConfig, ITextCommunicationFactory textCommunicationFactory)
    {
        // The driver factory is a lambda, so every invocation builds a new VpnDriver over the same
        // text communication factory.
        return new LogicFactory(appConfig,
            () => new VpnDriver(textCommunicationFactory, appConfig.PlatformTools),
            new NullVersionUpdateLogic(),
            ClientType.Web);
    }

    public LogicFactory(
        AppConfiguration appConfig,
        ITextCommunicationFactory textCommunicationFactory,
        IVersionUpdateLogic updateLogic,
        ClientType clientType)
        : this(appConfig, () => new VpnDriver(textCommunicationFactory, appConfig.PlatformTools), updateLogic, clientType)
    {
    }

    private LogicFactory(
        AppConfiguration appConfig,
        Func<IVpnDriver> createVpnDriver,
        IVersionUpdateLogic versionUpdateLogic,
        ClientType clientType)
    {
        _appConfig = appConfig;
        var settingsManager = _appConfig.SettingsManager;
        var secureStorage = _appConfig.SecureStorage;
        var systemInformationProvider = _appConfig.SystemInformationProvider;

        var sessionCollection = new SessionCollection();
        var setup = new Components.Setup.Setup(settingsManager, secureStorage, sessionCollection);
        // A local function rather than a value: each call builds a separate device claims handler,
        // one for the profile-creation controller API and one per session through the delegate
        // passed below.
        DeviceClaimsHandler CreateDeviceClaimsHandler() =>
            _appConfig.CreateDeviceClaimsHandler(setup, _appConfig, clientType);

        OverrideSrcIpProvider = new OverrideSrcIpProvider();

        // Setup handler
        var tokenProvider = new TokenProvider();
        // One token provider is shared by this certificate provider, the profile-creation
        // controller API and every login API that SetupLogic creates, so they all see the same
        // tokens.
        var certificateProviderForProfileCreation =
            new CertificateProvider(secureStorage, tokenProvider);

        var controllerApiForProfileCreation = new ControllerApi(appConfig.SecureStorage,
            appConfig.SystemInformationProvider,
            certificateProviderForProfileCreation,
            tokenProvider,
            setup,
            CreateDeviceClaimsHandler(),
            OverrideSrcIpProvider,
            settingsManager.TimeoutSettings.ConnectionTimeout);

        var logPackageHandler = new LogPackageHandler(settingsManager, systemInformationProvider);

        // Each call of the lambda yields a new ControllerLoginApi, but all of them reuse the same
        // profile-creation controller API and certificate provider.
        _setupLogic = new SetupLogic(setup, settingsManager, () =>
            new ControllerLoginApi(controllerApiForProfileCreation, certificateProviderForProfileCreation,
                secureStorage, tokenProvider, appConfig.SettingsManager.ProtectionProfileMode));
        StatusProvider = new StatusProvider(_setupLogic, logPackageHandler, settingsManager, secureStorage,
            systemInformationProvider, versionUpdateLogic,
            new AppSettings(setup)
            {
                AutoStart = settingsManager.AutoStart,
                AutoSaml = settingsManager.AutoSaml,
                PinCaching = settingsManager.PinCaching,
                NoIntroMessage = settingsManager.NoIntroMessage,
                ClientType = clientType
            },
            sessionCollection);
        // Assigned here so the authentication handler already carries the status provider when it
        // is handed to the session logic factory below.
        appConfig.ExternalAuthenticationHandler.StatusProvider = StatusProvider;
        var sessionLogicFactory = new SessionLogicFactory(
            _appConfig,
            StatusProvider,
            setup,
            createVpnDriver,
            appConfig.ExternalAuthenticationHandler,
            versionUpdateLogic,
            CreateDeviceClaimsHandler,
            clientType,
            logPackageHandler,
            OverrideSrcIpProvider);

        // Only Full and Lite clients track idleness from system information; Web and any other
        // type get a no-op implementation.
        IClientIdleLogic clientIdleLogic = clientType switch
        {
            ClientType.Full or ClientType.Lite => new ClientIdleLogic(appConfig.SystemInformationProvider),
            _ => new NullClientIdleLogic()
        };

        _sessionCollectionLogic = new SessionCollectionLogic(sessionLogicFactory, sessionCollection, clientIdleLogic);
        // The status provider was created before the session collection logic existed, so this
        // back-link can only be completed now.
        StatusProvider.SessionCollectionLogic = _sessionCollectionLogic;
        EmpowerLiveAppFactory = new EmpowerLiveAppFactory(StatusProvider,
            clientType == ClientType.Web);
    }

    public BusinessLogic CreateBusinessLogic(bool waitForReady = true)
    {
        // Passes the configured logic timeout and forwards waitForReady unchanged.
        return BusinessLogic.Create(_setupLogic, StatusProvider, _sessionCollectionLogic,
            _appConfig.SettingsManager.TimeoutSettings.LogicTimeout,
            waitForReady);
    }

    private readonly AppConfiguration _appConfig;
    private readonly SetupLogic _setupLogic;
    private readonly SessionCollectionLogic _sessionCollectionLogic;
}
