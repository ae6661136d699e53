/*
 * Holds the shared services once and passes them into each handler it builds, so a caller supplies
 * only the LoginData. The handler class is chosen by the runtime type of
 * LoginData.IdentityProvider, and each handler receives only the services its constructor takes.
 * Each call to either create method builds a new handler.
 */
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler.Factory;

/// <summary>
/// Makes the login handlers of one session: the one for the kind of the profile's identity
/// provider, and the one that finishes an on-boarding with a second factor.
/// </summary>
public class LoginHandlerFactory
{
    private readonly ProviderHandlerFactory _providerHandlerFactory;
    private readonly IActionCenter _actionCenter;
    private readonly AppSettings _appSettings;
    private readonly ISettingsManager _settingsManager;
    /// <summary>
    /// Only the credential and OIDC handlers receive the secure storage.
    /// </summary>
    private readonly ISecureStorage _secureStorage;
    private readonly ControllerLoginApi _controllerLoginApi;
    private readonly Fido2Handler _fido2Handler;

    public LoginHandlerFactory(ProviderHandlerFactory providerHandlerFactory, IActionCenter actionCenter, AppSettings appSettings, ISettingsManager settingsManager, ISecureStorage secureStorage, ControllerLoginApi controllerLoginApi, Fido2Handler fido2Handler)
    {
        _providerHandlerFactory = providerHandlerFactory;
        _actionCenter = actionCenter;
        _appSettings = appSettings;
        _settingsManager = settingsManager;
        _secureStorage = secureStorage;
        _controllerLoginApi = controllerLoginApi;
        _fido2Handler = fido2Handler;
    }

    public ILoginHandler CreateLoginHandler(LoginData loginData)
    {
        // Credential, SAML, OIDC and certificate providers each get their own handler. Any other
        // provider type, and a null provider, matches no type pattern, so it falls to the discard
        // and throws ErrorMessageException with InvalidIdentityProvider.
        return loginData.IdentityProvider switch
        {
            CredentialProvider provider => new ConnectCredentialsLoginHandler(_actionCenter, _appSettings, _controllerLoginApi,
                _secureStorage, _settingsManager, loginData, provider),
            SamlProvider provider => new ConnectSamlLoginHandler(_actionCenter, _appSettings, _controllerLoginApi, loginData,
                _providerHandlerFactory, provider),
            OidcProvider provider => new ConnectOidcLoginHandler(_actionCenter, _appSettings, _controllerLoginApi, _secureStorage,
                loginData, _providerHandlerFactory, provider),
            CertificateProvider provider => new ConnectCertificateLoginHandler(_actionCenter, _appSettings, _controllerLoginApi,
                _settingsManager, loginData, provider),
            _ => throw new ErrorMessageException(DisplayMessages.InvalidIdentityProvider)
        };
    }

    public ILoginHandler CreateOnBoardingHandler(LoginData loginData)
    {
        // When the handler builds its action, it reads LoginData.OnBoardingOtpSeed. The
        // Fido2Handler is passed to this handler and to no other.
        return new ConnectOnBoardingOtpLoginHandler(_actionCenter, _controllerLoginApi, loginData, _fido2Handler);
    }
}
