/*
 * Creates identity-provider handlers. CreateProviderHandler leaves the choice of handler to the
 * provider's own CreateHandler, passing this factory and the app settings. The typed Create
 * methods build SAML, OIDC and certificate handlers with the external authentication handler,
 * secure storage and settings manager captured at construction, so all handlers from one factory
 * share those instances.
 */
using Shared.Client.App;
using Shared.Client.App.Interfaces;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ProviderHandlerFactory
    {
        private ISecureStorage _secureStorage;
        private ExternalAuthenticationHandler _externalAuthenticationHandler;
        private AppSettings _appSettings;
        private ISettingsManager _settingsManager;

        public ProviderHandlerFactory(ISecureStorage secureStorage, ExternalAuthenticationHandler externalAuthenticationHandler, AppSettings appSettings, ISettingsManager settingsManager)
        {
            _secureStorage = secureStorage;
            _externalAuthenticationHandler = externalAuthenticationHandler;
            _appSettings = appSettings;
            _settingsManager = settingsManager;
        }

        public ProviderHandler CreateProviderHandler(IdentityProvider provider, bool isRemedy = false)
        {
            // isRemedy defaults to false and is passed through to the provider unchanged.
            return provider.CreateHandler(this, _appSettings, isRemedy);
        }


        public SamlHandler CreateSamlHandler(SamlProvider samlProvider, bool autoAuth, bool isRemedy)
        {
            return new SamlHandler(samlProvider,
                _externalAuthenticationHandler, autoAuth, isRemedy);
        }
        public OidcHandler CreateOidcHandler(OidcProvider oidcProvider, string browserHost, bool autoAuth, bool isRemedy)
        {
            // The OidcHandler constructor takes the browser host last, after the auto-auth and
            // remedy flags, unlike this method's parameter order.
            return new OidcHandler(oidcProvider,
                _externalAuthenticationHandler, _secureStorage, _settingsManager, autoAuth, isRemedy, browserHost);
        }

        public CertificateHandler CreateCertificateHandler(CertificateProvider provider, bool autoAuth)
        {
            return new CertificateHandler(provider, _secureStorage, autoAuth);
        }
    }
}
