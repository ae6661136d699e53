/*
 * Sets up and runs a client login against a controller. InitializeController stores the controller
 * URL, fetches its CA certificate, checks it against the expected or next fingerprint, and looks
 * up the identity provider by name. LoginAsync then gets the claims token, the entitlement tokens
 * and the VPN certificate, in that order. LoginWithOnBoardingOtpAsync replaces the first step with
 * an OTP check. Most failures become ErrorMessageException or IOErrorMessageException with display
 * text, and many first raise OnCollectiveFailoverTriggeredAsync. The fields _controllerUrl and
 * _identityProvider are checked by IsOperationValid, and CleanUp resets them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Ssl.Exceptions;
using Shared.Utility.Json;
using DnsClient;
using System.Net;
using System.Threading;
namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Callers must run InitializeController before any login method, because IsOperationValid
    /// throws InvalidOperationException while no controller URL is stored.
    /// </summary>
    public class ControllerLoginApi : IControllerLoginApi, IDisposable
    {
        private IControllerApi _controllerApi;
        private ICertificateProvider _certificateProvider;
        private ISecureStorage _secureStorage;
        private ITokenProvider _tokenProvider;
        /// <summary>
        /// Passed unchanged to RetrieveCaCertificate each time SetNewController runs.
        /// </summary>
        private bool _requireCaCertificateInSystemStorage;

        /// <summary>
        /// Null until SetNewController assigns it and again after CleanUp. It is assigned before
        /// certificate retrieval, so it stays set even when retrieval then throws.
        /// </summary>
        private ControllerUrl? _controllerUrl;
        /// <summary>
        /// Set by InitializeController from the controller's lookup, then overwritten by LoginAsync
        /// with the provider carried in the LoginData.
        /// </summary>
        private IdentityProvider _identityProvider;

        /// <summary>
        /// A fixed 2 seconds, used as the timeout for both the desktop and the mobile DNS checks.
        /// </summary>
        private readonly TimeSpan _dnsResponseTimeout;

        public ControllerLoginApi(IControllerApi controllerApi, ICertificateProvider certificateProvider, ISecureStorage secureStorage,
                ITokenProvider tokenProvider, bool requireCaCertificateInSystemStorage)
        {
            _controllerApi = controllerApi;
            _certificateProvider = certificateProvider;
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
            _requireCaCertificateInSystemStorage = requireCaCertificateInSystemStorage;

            _dnsResponseTimeout = TimeSpan.FromSeconds(2);
        }

        /// <summary>
        /// Raised through AsyncEvent.InvokeAsync and awaited before the translated exception is
        /// thrown, so handlers finish before the caller sees the error.
        /// </summary>
        public event Func<Task> OnCollectiveFailoverTriggeredAsync;

        /// <summary>
        /// Clears the claims token and authorization data on the token provider and the certificate
        /// provider's login tokens. Every catch in LoginAsync calls it, and so does CleanUp.
        /// </summary>
        private void CleanLoginTokens()
        {
            _tokenProvider.ClaimsToken = null;
            _tokenProvider.AuthorizationData = null;
            _certificateProvider.CleanLoginTokens();
        }

        /// <summary>
        /// By default only the controller URL is required. With checkAll the identity provider must
        /// also be set. LoginAsync uses the default because it assigns the identity provider from
        /// loginData right after the check.
        /// </summary>
        private void IsOperationValid(bool checkAll = false)
        {
            if (_controllerUrl == null)
            {
                Log.Error("Login called without Controller URL.");
                throw new InvalidOperationException();
            }
            if (!checkAll)
            {
                return;
            }
            if (_identityProvider == null)
            {
                Log.Error($"Login called without Identity Provider.");
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True only when a URL and an identity provider are stored and the controller API reports
        /// that it is initialized.
        /// </summary>
        public bool IsControllerInitialized()
        {
            return _controllerUrl != null && _identityProvider != null && _controllerApi.IsInitialized;
        }

        /// <summary>
        /// If SetNewController returns no new certificate, the fingerprint check is skipped and
        /// newCertificateFingerprint stays null. Only the identity provider lookup then runs.
        /// </summary>
        public void InitializeController(ControllerUrl controllerUrl, string caFingerprint, string identityProviderName,
            string nextCaFingerprint, out IdentityProvider identityProvider, out string newCertificate, out string newCertificateFingerprint)
        {
            newCertificateFingerprint = null;
            SetNewController(controllerUrl, out newCertificate);

            if (!string.IsNullOrEmpty(newCertificate))
            {
                // A freshly retrieved certificate with no expected fingerprint is rejected rather
                // than accepted without a check.
                if (string.IsNullOrEmpty(caFingerprint))
                {
                    Log.Warn("No certificate found for the controller. Maybe it's removed from keychain or the keychain is not functional.");
                    throw new ErrorMessageException(DisplayMessages.InvalidCertificateError);
                }

                // Both sides are compared case-insensitively, so the lowercase thumbprint also
                // matches an uppercase fingerprint from the URL.
                var controllerFingerprint = newCertificate.GetSha256ThumbprintLower();
                // On success the out value tells the caller which of the two expected fingerprints
                // matched.
                if (!CheckFingerprints(controllerFingerprint, caFingerprint, nextCaFingerprint, out newCertificateFingerprint))
                {
                    newCertificateFingerprint = null;
                    Log.Warn("CA fingerprint does not match the one from the URL. " +
                            $"URL: {caFingerprint}, Controller: {controllerFingerprint}\n" +
                            $"Full Certificate: {newCertificate}");
                    throw new ErrorMessageException(DisplayMessages.InvalidCertificateError);
                }
                else
                {
                    Log.Info("CA fingerprint verified.");
                }
            }

            identityProvider = FetchIdentityProvider(identityProviderName);
            Log.Info($"Identity Provider {identityProviderName} found.");

            _identityProvider = identityProvider;
        }

        /// <summary>
        /// Compares against the current fingerprint first, then the next one. Example: the
        /// controller gives "ab12". If caFingerprint is "AB12", the result is true with the match
        /// set to caFingerprint. If caFingerprint is "cd34" and next is "AB12", the result is true
        /// with the match set to next. With an empty next the result is false and the match is set
        /// to that empty value.
        /// </summary>
        private static bool CheckFingerprints(string caFingerprintOnController, string caFingerprint, string nextCaFingerprint, out string matchingFingerprint)
        {
            if (caFingerprintOnController.Equals(caFingerprint, StringComparison.InvariantCultureIgnoreCase))
            {
                matchingFingerprint = caFingerprint;
                return true;
            }
            matchingFingerprint = nextCaFingerprint;
            return !string.IsNullOrEmpty(nextCaFingerprint)
                && caFingerprintOnController.Equals(nextCaFingerprint, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Stores the URL, retrieves the CA certificate and initializes the controller API with it.
        /// All failures listed here are turned into ErrorMessageException or
        /// IOErrorMessageException for the UI.
        /// </summary>
        private void SetNewController(ControllerUrl controllerUrl, out string newCertificate)
        {
            _controllerUrl = controllerUrl;

            Log.Debug($"HostInfo '{controllerUrl}'");
            try
            {
                newCertificate = _certificateProvider.RetrieveCaCertificate(controllerUrl, _controllerApi,
                        _secureStorage, _requireCaCertificateInSystemStorage);
                try
                {
                    // A null new certificate means the certificate provider's existing CA
                    // certificate is used instead.
                    _controllerApi.Initialize(controllerUrl, newCertificate ?? _certificateProvider.CaCertificate);
                }
                catch (CertificateInvalidException ce)
                {
                    // Cleared so the caller skips the fingerprint check for a certificate the
                    // controller rejected. The exception is swallowed only when the failure was
                    // about the CA and migration to the next CA succeeded.
                    newCertificate = null;
                    if (!ce.InvalidCa || !_controllerApi.MigrateNextCaCertificate())
                    {
                        throw new ErrorMessageException(DisplayMessages.InvalidCertificateError);
                    }
                }
            }
            catch (ApiVersionIncompatibleException e)
            {
                newCertificate = null;
                Log.Error($"Incompatible API version with controller '{controllerUrl}'. Details: {e.Message}]");
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError);
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{controllerUrl}' was not accepted even with the next CA. Details: {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidCertificateError);
            }
            catch (HttpException e)
            {
                // Statuses below 500 mean the host refused the request and is reported as not a
                // controller. Example: 404 gives NotAController, while 503 gives InternalError.
                if (e.StatusCode < 500)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider CA retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController);
                }
                Log.Error($"Request to controller '{controllerUrl}' during CA certificate retrieval." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
            catch (IOException e)
            {
                Log.Error($"First connection to controller '{controllerUrl}' has failed. Details: {e.Message}");
                throw new IOErrorMessageException(e.Message);
            }
        }

        /// <summary>
        /// A null lookup result becomes InvalidIdentityProvider. HTTP errors are split at status
        /// 500 as in SetNewController, and any other exception propagates unchanged.
        /// </summary>
        private IdentityProvider FetchIdentityProvider(string identityProviderName)
        {
            try
            {
                var providerDetails = _controllerApi.FetchIdentityProviderByName(identityProviderName);
                if (providerDetails == null)
                {
                    Log.Info($"Identity Provider {identityProviderName} could not be found.");
                    throw new ErrorMessageException(DisplayMessages.InvalidIdentityProvider);
                }

                return IdentityProvider.CreateDefaultProviderFromContract(providerDetails);
            }
            catch (HttpException e)
            {
                if (e.StatusCode < 500)
                {
                    Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval has been rejected with {e.StatusCode}.");
                    throw new ErrorMessageException(DisplayMessages.NotAController);
                }
                Log.Error($"Request to controller '{_controllerUrl}' during provider name retrieval." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
        }

        /// <summary>
        /// The order matters: entitlement tokens and the VPN certificate are requested only after
        /// the claims token succeeds. Each listed catch clears login tokens before rethrowing, so a
        /// failed attempt leaves no partial tokens.
        /// </summary>
        public async Task LoginAsync(LoginData loginData, AuthenticationDisplayMessages displayMessages)
        {
            IsOperationValid();
            // The provider comes from loginData, so the later IsOperationValid(true) checks in the
            // entitlement and VPN steps pass when loginData carries one.
            _identityProvider = loginData.IdentityProvider;

            Log.Info($"Logging in using '{_identityProvider.Name}'.");
            try
            {
                await LoginControllerAsync(loginData, displayMessages)
                    .ConfigureAwait(false);

                await RetrieveEntitlementTokenAsync(loginData)
                        .ConfigureAwait(false);

                await UpdateVpnTokenAsync()
                    .ConfigureAwait(false);

                Log.Debug("Successfully retrieved all tokens during login.");
            }
            catch (NoEntitlementException)
            {
                CleanLoginTokens();
                throw new ErrorMessageException(DisplayMessages.NoEntitlementToken);
            }
            catch (ErrorMessageException)
            {
                Log.Debug("Failed to login.");
                CleanLoginTokens();
                throw;
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version with controller '{_controllerUrl}' on login. Details: {e.Message}]");
                CleanLoginTokens();
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError);
            }
            catch (OnBoardingOtpException)
            {
                Log.Info("Two factor authentication required for on-boarding.");
                CleanLoginTokens();
                throw;
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. Reason: {e.Message}");
                CleanLoginTokens();
                throw new ErrorMessageException(e.Message);
            }
        }

        /// <summary>
        /// Needs both URL and identity provider. The claims step is replaced by validating the OTP
        /// against the on-boarding seed kept in loginData, then the same entitlement and VPN steps
        /// follow.
        /// </summary>
        public async Task LoginWithOnBoardingOtpAsync(LoginData loginData, string otp, Func<bool> isCanceled)
        {
            IsOperationValid(true);
            PostAuthenticationResponse result;
            try
            {
                result = await _controllerApi.ValidateOnBoardingOtpAsync(_identityProvider, loginData.OnBoardingOtpSeed, otp, isCanceled)
                    .ConfigureAwait(false);

                // A null response passes a null warning, so no consumable is added.
                AddPasswordWarningUserActionIfNeeded(loginData, result?.PasswordWarning);

                await RetrieveEntitlementTokenAsync(loginData)
                        .ConfigureAwait(false);

                await UpdateVpnTokenAsync()
                    .ConfigureAwait(false);

                Log.Debug("Successfully retrieved all tokens during login.");
            }
            catch (NoEntitlementException)
            {
                // SAML providers receive the raw NoEntitlementException. Every other provider type
                // gets the NoEntitlementToken display message.
                switch (loginData.IdentityProvider)
                {
                     case SamlProvider:
                        throw;
                }
                throw new ErrorMessageException(DisplayMessages.NoEntitlementToken);
            }
            catch (ApiVersionIncompatibleException e)
            {
                Log.Error($"Incompatible API version with controller '{_controllerUrl}' on login. Details: {e.Message}]");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.ApiIncompatibleError);
            }
            catch (CertificateInvalidException e)
            {
                Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. Reason: {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(e.Message);
            }
            catch (IOException e)
            {
                Log.Error("Connection to controller during on-boarding OTP authentication has failed. Reason: " + e.Message);
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(e.Message);
            }
            catch (HttpException)
            {
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
            catch (ArgumentException ae)
            {
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator + " (" + ae.Message + ")");
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
        }

        /// <summary>
        /// The lookup itself runs synchronously. Await is used only to raise the failover event.
        /// After a CA-related certificate error and a successful migration to the next CA, the
        /// lookup is retried once. That retry runs inside the catch block, so its exceptions leave
        /// the method untranslated.
        /// </summary>
        public async Task<ProviderNameObject> GetProviderDetailsAsync(string providerName)
        {
            try
            {
                Log.Info($"Fetching provider details for '{providerName}'.");
                return _controllerApi.FetchIdentityProviderByName(providerName);
            }
            catch (CertificateInvalidException e)
            {
                if (!e.InvalidCa || !_controllerApi.MigrateNextCaCertificate())
                {
                    throw new IOErrorMessageException(e.Message);
                }
                return _controllerApi.FetchIdentityProviderByName(providerName);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' has failed. Reason: {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new IOErrorMessageException(DisplayMessages.ControllerConnectionError);
            }
            catch (HttpException e)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
        }

        /// <summary>
        /// Clears the certificate provider's login tokens first, so the claims request starts
        /// without tokens left from an earlier attempt. A null response throws
        /// ArgumentNullException, which the ArgumentException catch below turns into a
        /// PleaseContactYourAdministrator message and a failover event.
        /// </summary>
        private async Task LoginControllerAsync([System.Diagnostics.CodeAnalysis.NotNull] LoginData loginData,
            AuthenticationDisplayMessages authenticationDisplayMessage)
        {
            Log.Info("Authenticating for the first time. " + loginData.IdentityProvider.Name);

            _certificateProvider.CleanLoginTokens();

            try
            {
                var response = await _controllerApi.UpdateClaimsTokenAsync(loginData.IdentityProvider)
                    .ConfigureAwait(false);

                if (response == null)
                {
                    throw new ArgumentNullException(nameof(response));
                }
                AddPasswordWarningUserActionIfNeeded(loginData, response.PasswordWarning);
            }
            catch (CertificateInvalidException ce)
            {
                if (!ce.InvalidCa || !_controllerApi.MigrateNextCaCertificate())
                {
                    throw;
                }
                // The retry after migration sits inside the catch block, so the sibling catches do
                // not translate its failures.
                var result = await _controllerApi.UpdateClaimsTokenAsync(loginData.IdentityProvider)
                    .ConfigureAwait(false);

                AddPasswordWarningUserActionIfNeeded(loginData, result.PasswordWarning);
            }
            catch (HttpSeeOtherException)
            {
                throw;
            }
            catch (HttpNotAcceptableException e)
            {
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ApiVersionIncompatibleException(e.Message, e);
            }
            catch (IOException e)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' during login has failed. Reason: {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new IOErrorMessageException(e.Message);
            }
            catch (HttpUnauthorizedException)
            {
                // On 401 the identity provider's token is discarded and the caller-supplied
                // authentication failure text is shown.
                Log.Warn(authenticationDisplayMessage.AuthenticationFailed);
                _identityProvider.DiscardToken(true);

                throw new ErrorMessageException(authenticationDisplayMessage.AuthenticationFailed);
            }
            catch (HttpPreconditionFailedException e)
            {
                // The 412 body is parsed as an on-boarding error. When an OTP is required,
                // OnBoardingOtpException carries the OTP message and username to the caller. Any
                // other on-boarding error becomes OnBoardingFailedError.
                var restError = Serializer.ToObject<OnBoardingRestErrorContract>(e.Body);
                if (restError.OtpRequired)
                {
                    throw new OnBoardingOtpException
                    {
                        OtpMessage = restError.OtpMessage,
                        Username = restError.Username
                    };
                }

                Log.Warn($"On-boarding failed on the controller '{_controllerUrl}'. " + restError.Message);
                throw new ErrorMessageException(DisplayMessages.OnBoardingFailedError);
            }
            catch (HttpException e)
            {
                Log.Error($"Request to controller '{_controllerUrl}' during login has been rejected. Reason: (HTTP {e.StatusCode}) {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.InternalError);
            }
            catch (CryptographicException e)
            {
                throw new ErrorMessageException(e.Message);
            }
            catch (ArgumentException e)
            {
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator + " (" + e.Message + ")");
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
        }

        private static void AddPasswordWarningUserActionIfNeeded(LoginData loginData, PasswordWarningContract passwordWarning)
        {
            // The consumable is only added when the controller sent a warning. Its message and
            // expiry are kept for later display.
            if (passwordWarning != null)
            {
                loginData.Consumables.Add(new PasswordWarningConsumable(passwordWarning.Message, passwordWarning.Expires));
            }
        }

        /// <summary>
        /// A token count of zero throws NoEntitlementException inside the try. None of the catches
        /// here match it, so it reaches the caller. The license catch comes before the generic
        /// HttpException catch and passes the status code on with LicenseError.
        /// </summary>
        private async Task RetrieveEntitlementTokenAsync(LoginData loginData)
        {
            IsOperationValid(true);

            try
            {
                Log.Info("Getting entitlement tokens for the first time.");
                var authorizationData = await _controllerApi.UpdateEntitlementTokensAsync()
                    .ConfigureAwait(false);

                if (authorizationData.Tokens.Count > 0)
                {
                    Log.Debug("Successfully retrieved entitlement token(s) during login.");

                    UpdateLoginData(loginData, authorizationData);
                    return;
                }

                Log.Info("No entitlement token could be retrieved during login.");
                throw new NoEntitlementException();
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving new entitlement token from '{_controllerUrl}' during login has failed." +
                    $" Reason: {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new IOErrorMessageException(e.Message);
            }
            catch (HttpLicenseException e)
            {
                Log.Warn($"The user license limit has been reached on the controller '{_controllerUrl}'.");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.LicenseError, e.StatusCode);
            }
            catch (HttpException e)
            {
                Log.Error($"Retrieving entitlement token from controller '{_controllerUrl}' during login has been rejected." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(e.Message);
            }
            catch (FormatException e)
            {
                Log.Error($"JSON parsing error. {e}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
            }
            catch (InvalidClaimsTokenException ice)
            {
                Log.Warn($"Claims token update failed: {ice.Message}");
                throw new ErrorMessageException(DisplayMessages.InvalidClaimsToken);
            }
        }

        private void UpdateLoginData(LoginData loginData, AuthorizationData authorizationData)
        {
            // The message of the day becomes a full-screen consumable tied to the controller's
            // host name.
            if (!string.IsNullOrEmpty(authorizationData.MessageOfTheDay))
            {
                loginData.Consumables.Add(MotdConsumable.GetFullScreen(loginData.ControllerUrl.Url.Host, authorizationData.MessageOfTheDay));
            }

            // Without client settings this sets ForceKeepMeSignedIn to null, replacing any earlier
            // value.
            loginData.ForceKeepMeSignedIn = authorizationData.ClientSettings?.KeepMeSignedIn;
        }

        /// <summary>
        /// A false result from UpdateVpnCertificate throws LoginFailed inside the try. That error
        /// matches neither catch, so it reaches the caller without a failover event.
        /// </summary>
        private async Task UpdateVpnTokenAsync()
        {
            IsOperationValid(true);

            try
            {
                Log.Info("Updating vpn certificate.");
                if (_controllerApi.UpdateVpnCertificate())
                {
                    Log.Debug("Successfully retrieved vpn certificate during login.");
                    return;
                }

                Log.Info("Vpn certificate could not be retrieved during login.");
                throw new ErrorMessageException(DisplayMessages.LoginFailed);
            }
            catch (IOException e)
            {
                Log.Error($"Retrieving vpn certificate from controller '{_controllerUrl}' during login has failed." +
                    $" Reason: {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new IOErrorMessageException(e.Message);
            }
            catch (HttpException e)
            {
                Log.Error($"Retrieving vpn certificate from controller '{_controllerUrl}' during login has been rejected." +
                    $" Reason: (HTTP {e.StatusCode}) {e.Message}");
                await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                throw new ErrorMessageException(e.Message);
            }
        }

        public IOtpSeed InitializeOnBoardingOtpSeed()
        {
            // Uses whichever identity provider is current, with no IsOperationValid check.
            return _controllerApi.InitializeOnBoardingOtpSeed(_identityProvider);
        }

        /// <summary>
        /// Android and iOS use the system resolver path instead of the DnsClient query.
        /// </summary>
        private static bool IsMobile => System.OperatingSystem.IsAndroid() || System.OperatingSystem.IsIOS();

        // may take ~2s to resolve
        public async Task<bool> IsDnsResponsive()
        {
            if (IsMobile)
            {
                // different implementation for mobile platforms
                return await HandleMobileIsDnsResponsive();
            }

            // Sends an uncached A-record query for the controller host. Finishing without an
            // exception counts as responsive. Any exception, including a timeout or a missing URL,
            // gives false.
            try
            {
                var client = new LookupClient();
                var question = new DnsQuestion(_controllerUrl.Url.Host, QueryType.A, QueryClass.IN);
                var options = new DnsQueryAndServerOptions {UseCache = false, Timeout = _dnsResponseTimeout};
                await client.QueryAsync(question, options);
                return true;
            }
            catch (Exception e)
            {
                Log.Debug("DNS lookup failed: " + e.Message);
                return false;
            }
        }

        private async Task<bool> HandleMobileIsDnsResponsive()
        {
            // A missing URL or blank host gives false without any lookup.
            var host = _controllerUrl?.Url?.Host;
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            try
            {
                // The token cancels the system lookup after the 2-second timeout. The cancellation
                // surfaces as an exception and gives false.
                using var cts = new CancellationTokenSource(_dnsResponseTimeout);
                var addresses = await Dns.GetHostAddressesAsync(host, cts.Token).ConfigureAwait(false);
                // Responsive only when at least one address was resolved.
                return addresses != null && addresses.Length > 0;
            }
            catch (Exception e)
            {
                Log.Debug($"DNS resolution failed for host '{host}': {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// After this, IsControllerInitialized is false and login methods throw
        /// InvalidOperationException until InitializeController runs again.
        /// </summary>
        public void CleanUp()
        {
            CleanLoginTokens();
            _controllerUrl = null;
            _identityProvider = null;
            _controllerApi.CleanUp();
        }

        public void Dispose()
        {
            // Disposal performs the same reset as CleanUp, including the controller API cleanup.
            CleanUp();
        }
    }
}
