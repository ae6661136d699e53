/*
 * Builds the logic components a client needs once a login is known, passing in dependencies
 * captured at construction. The same token provider, certificate provider, controller API,
 * device-claims handler, action center, VPN driver and app configuration instances go to every
 * component that uses them, so those components share state through these objects. Some creators
 * need the output of others. A SiteStatusProvider from CreateSiteStatusProvider feeds
 * CreateControllerLogic, CreateSitesLogic and CreateDeviceNetworkLogic. CreateControllerLogic also
 * needs a UserActionLifeCycleLogic, so callers must build those first.
 */
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.DeviceNetwork;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.Gateway.Factory;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.ClientApps.Interfaces;

namespace Shared.Client.Logic.Factory
{
    public class ConnectedLogicFactory
    {
        private ITokenProvider _tokenProvider;
        private CertificateProvider _certificateProvider;
        private ControllerApi _controllerApi;
        private DeviceClaimsHandler _deviceClaimsHandler;
        private IActionCenter _actionCenter;
        private AppConfiguration _appConfig;
        private IVpnDriver _vpnDriver;
        private ProviderHandlerFactory _providerHandlerFactory;
        private SessionDetailsHandler _sessionDetailsHandler;
        private LogPackageHandler _logPackageHandler;
        private OverrideSrcIpProvider _overrideSrcIpProvider;

        /// <summary>
        /// Performs no validation: each reference is stored as given and is dereferenced only
        /// later, when a Create method uses it.
        /// </summary>
        public ConnectedLogicFactory(
            ITokenProvider tokenProvider,
            CertificateProvider certificateProvider,
            ControllerApi controllerApi,
            DeviceClaimsHandler deviceClaimsHandler,
            IActionCenter actionCenter,
            AppConfiguration appConfig,
            IVpnDriver vpnDriver,
            ProviderHandlerFactory providerHandlerFactory,
            SessionDetailsHandler sessionDetailsHandler,
            LogPackageHandler logPackageHandler,
            OverrideSrcIpProvider overrideSrcIpProvider)
        {
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
            _controllerApi = controllerApi;
            _deviceClaimsHandler = deviceClaimsHandler;
            _actionCenter = actionCenter;
            _appConfig = appConfig;
            _vpnDriver = vpnDriver;
            _providerHandlerFactory = providerHandlerFactory;
            _sessionDetailsHandler = sessionDetailsHandler;
            _logPackageHandler = logPackageHandler;
            _overrideSrcIpProvider = overrideSrcIpProvider;
        }

        /// <summary>
        /// Calls TimeoutSettings.CreateBackoffTimeout on every invocation, so each VPN driver logic
        /// gets whatever timeout that call returns rather than a shared field.
        /// </summary>
        public VpnDriverLogic CreateVpnDriverLogic(ISiteStatusProvider siteStatusProvider)
        {
            var vpnDriverLogic = new VpnDriverLogic(_vpnDriver,
                                                TimeoutSettings.CreateBackoffTimeout(),
                                                siteStatusProvider,
                                                _certificateProvider);

            // Each call adds one more subscription and nothing here removes it, so every VPN
            // driver logic created reports status changes to the same session details handler.
            vpnDriverLogic.OnVpnStatusUpdated += _sessionDetailsHandler.OnNewVpnStatus;
            return vpnDriverLogic;
        }

        /// <summary>
        /// Uses the token provider passed in, not the one captured at construction; only the action
        /// center comes from this factory.
        /// </summary>
        public ClientAppLogic CreateClientAppLogic(ITokenProvider tokenProvider, IClientAppSourcesProvider appSourcesProvider, IUserActionInteractionProvider userActionInteractionProvider)
        {
            return new ClientAppLogic(appSourcesProvider,
                userActionInteractionProvider, _actionCenter, tokenProvider);
        }

        /// <summary>
        /// Takes the identity provider and controller URL from the login data, and the FIDO2
        /// handler and settings manager from the app configuration.
        /// </summary>
        public UserActionLifeCycleLogic CreateUserActionLifeCycleLogic(LoginData loginData)
        {
            return new UserActionLifeCycleLogic(loginData.IdentityProvider,
                _actionCenter,
                _controllerApi,
                _deviceClaimsHandler,
                _providerHandlerFactory,
                _appConfig.Fido2Handler,
                _tokenProvider,
                _appConfig.SettingsManager, loginData.ControllerUrl);
        }

        public SiteStatusProvider CreateSiteStatusProvider(LoginData loginData)
        {
            return new SiteStatusProvider(loginData.ControllerUrl,
                _tokenProvider,
                _certificateProvider,
                _overrideSrcIpProvider,
                _appConfig.SettingsManager.IsService && _appConfig.SystemInformationProvider.IsAlwaysOn());
        }

        public ControllerLogic CreateControllerLogic(LoginData loginData,
                                                     UserActionLifeCycleLogic userActionLifeCycleLogic,
                                                     SiteStatusProvider siteStatusProvider)
        {
            return new ControllerLogic(loginData.ControllerUrl,
                            loginData.IdentityProvider,
                            _controllerApi,
                            userActionLifeCycleLogic,
                            _tokenProvider,
                            _certificateProvider,
                            siteStatusProvider,
                            _appConfig.SettingsManager.TimeoutSettings.DeviceClaimsUpdateInterval / 1000);
        }

        public SitesLogic CreateSitesLogic(ITokenProvider tokenProvider,
                                            IRemedyConsumer remedyConsumer,
                                            SiteStatusProvider siteStatusProvider)
        {
            // A new GatewayLogicFactory is built on every call. It wraps the shared VPN driver in
            // a text-communication factory and uses the token provider given here rather than the
            // captured one.
            var gatewayLogicFactory = new GatewayLogicFactory(new VpnDriverTextCommunicationFactory(_vpnDriver), tokenProvider,
                _deviceClaimsHandler, siteStatusProvider, remedyConsumer, _logPackageHandler, _controllerApi);
            return new SitesLogic(gatewayLogicFactory);
        }


        public IDeviceNetworkLogic CreateDeviceNetworkLogic(SiteStatusProvider siteStatusProvider)
        {
            // In web mode a null-object implementation is returned, so callers always get an
            // IDeviceNetworkLogic and the site status provider goes unused.
            if(_appConfig.SettingsManager.IsWeb) return new NullDeviceNetworkLogic();

            return new DeviceNetworkLogic(_tokenProvider,
                                        siteStatusProvider, _appConfig.SystemInformationProvider);
        }
    }
}
