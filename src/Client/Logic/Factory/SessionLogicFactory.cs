/*
 * Builds a complete per-profile session. Each CreateAsync call creates a fresh token provider,
 * action center, certificate provider, device claims handler, controller APIs, login logic factory
 * and connected logic factory with its own VPN driver, then passes them all to
 * SessionLogic.CreateAsync. Only a few objects are shared across sessions: the provider handler
 * factory built once in the constructor, and the injected status provider, log package handler and
 * source IP override provider. Within one session the same token provider and action center are
 * threaded through every component, so login, controller calls and connected logic see the same
 * state.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;

namespace Shared.Client.Logic.Factory;

public class SessionLogicFactory
{
    public SessionLogicFactory(AppConfiguration appConfig, StatusProvider statusProvider,
        Components.Setup.Setup setup,
        Func<IVpnDriver> createVpnDriver,
        ExternalAuthenticationHandler externalAuthenticationHandler,
        IVersionUpdateLogic versionUpdateLogic,
        Func<DeviceClaimsHandler> deviceClaimsHandlerFactory,
        ClientType clientType,
        LogPackageHandler logPackageHandler,
        OverrideSrcIpProvider overrideSrcIpProvider)
    {
        _appConfig = appConfig;
        _statusProvider = statusProvider;
        _setup = setup;
        _createVpnDriver = createVpnDriver;
        _versionUpdateLogic = versionUpdateLogic;
        _deviceClaimsHandlerFactory = deviceClaimsHandlerFactory;
        _clientType = clientType;
        _logPackageHandler = logPackageHandler;
        _overrideSrcIpProvider = overrideSrcIpProvider;
        // Built once and shared by every session this factory creates, unlike the per-session
        // objects in CreateAsync; it reads the status provider's app settings at this point.
        _providerHandlerFactory = new ProviderHandlerFactory(_appConfig.SecureStorage,
            externalAuthenticationHandler, _statusProvider.AppSettings, _appConfig.SettingsManager);
    }


    /// <summary>
    /// These read through the app configuration on each access, so every session picks up the
    /// current settings and timeouts.
    /// </summary>
    private TimeoutSettings TimeoutSettings => _appConfig.SettingsManager.TimeoutSettings;
    private ISettingsManager SettingsManager => _appConfig.SettingsManager;
    private ISecureStorage SecureStorage => _appConfig.SecureStorage;

    public async Task<SessionLogic> CreateAsync(Profile profile)
    {
        var tokenProvider = new TokenProvider();
        var sessionDetailsHandler = new SessionDetailsHandler();
        var actionCenter = new ActionCenter(_appConfig.ShortcutHandler);
        var certificateProvider = new CertificateProvider(SecureStorage, tokenProvider);
        // A new claims handler per session, obtained from the delegate that LogicFactory supplied.
        var deviceClaimsHandler = _deviceClaimsHandlerFactory();
        var controllerApi = new ControllerApi(_appConfig.SecureStorage, _appConfig.SystemInformationProvider,
            certificateProvider, tokenProvider, _setup,
            deviceClaimsHandler, _overrideSrcIpProvider, TimeoutSettings.ConnectionTimeout);
        var controllerLoginApi = new ControllerLoginApi(controllerApi, certificateProvider, SecureStorage, tokenProvider,
                SettingsManager.ProtectionProfileMode);
        var loginLogicFactory = new LoginLogicFactory(
            new LoginHandlerFactory(_providerHandlerFactory, actionCenter, _statusProvider.AppSettings,
                SettingsManager, SecureStorage, controllerLoginApi, _appConfig.Fido2Handler),
            controllerLoginApi, actionCenter);
        // _createVpnDriver() is invoked here, so each session owns its own driver instance; the
        // connected logic factory receives it together with this session's controller API and
        // claims handler.
        var connectedLogicFactory = new ConnectedLogicFactory(tokenProvider, certificateProvider, controllerApi,
            deviceClaimsHandler,
            actionCenter, _appConfig, _createVpnDriver(), _providerHandlerFactory,
            sessionDetailsHandler, _logPackageHandler, _overrideSrcIpProvider);
        // The session logic receives both the login path and the connected path, and they share
        // the token and certificate providers built above.
        return await SessionLogic.CreateAsync(actionCenter, profile, tokenProvider, deviceClaimsHandler,
            loginLogicFactory, connectedLogicFactory,
            _appConfig, _versionUpdateLogic, _statusProvider, sessionDetailsHandler, certificateProvider, _clientType, controllerApi,
            controllerLoginApi);
    }

    private readonly AppConfiguration _appConfig;
    private readonly StatusProvider _statusProvider;
    private readonly Components.Setup.Setup _setup;
    private readonly Func<IVpnDriver> _createVpnDriver;
    private readonly IVersionUpdateLogic _versionUpdateLogic;
    private readonly Func<DeviceClaimsHandler> _deviceClaimsHandlerFactory;
    private readonly ClientType _clientType;
    private readonly LogPackageHandler _logPackageHandler;
    private readonly OverrideSrcIpProvider _overrideSrcIpProvider;
    private readonly ProviderHandlerFactory _providerHandlerFactory;
}
