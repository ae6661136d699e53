/*
 * Runs the client's authentication, authorization, on-boarding OTP and certificate exchanges with
 * the controller through one ControllerCoreApi, and folds the results into the shared token
 * provider, secure storage, certificate provider and device claims handler. Successful
 * authentications from UpdateClaimsTokenAsync and ValidateOnBoardingOtpAsync go through
 * HandlePostAuthenticationAsync, which stores any on-boarding cookie, records the authentication
 * data and starts a device claims update. Several calls catch a CertificateInvalidException
 * flagged as an invalid CA, switch to a next CA stored for the controller host through
 * MigrateNextCaCertificate, and retry once. OTP and password flows turn IO and HTTP failures into
 * ErrorMessageException or an ErrorMessage for display. The core API must be initialized through
 * Initialize before controller requests are made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Interface;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Extensions;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Ssl.Exceptions;
using Shared.Utility.Constants;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller;

/// <summary>
/// Besides the controller API, the class acts as remedy action handler and as VPN and CA
/// certificate fetcher, which is why RetrieveVpnCertificate passes `this` to the certificate
/// provider; connectionTimeout is used only to build the core API.
/// </summary>
public class ControllerApi(
    ISecureStorage secureStorage,
    ISystemInformationProvider systemInformationProvider,
    ICertificateProvider certificateProvider,
    ITokenProvider tokenProvider,
    Setup.Setup setup,
    IDeviceClaimsHandler deviceClaimsHandler,
    OverrideSrcIpProvider overrideSrcIpProvider,
    int connectionTimeout)
    : IControllerApi, IRemedyActionHandler, IVpnCertificateFetcher, ICaCertificateFetcher
{
    private ISecureStorage _secureStorage = secureStorage;
    private ISystemInformationProvider _systemInformationProvider = systemInformationProvider;
    private ICertificateProvider _certificateProvider = certificateProvider;
    private ITokenProvider _tokenProvider = tokenProvider;
    private Setup.Setup _setup = setup;
    private IDeviceClaimsHandler _deviceClaimsHandler = deviceClaimsHandler;
    /// <summary>
    /// Created once per instance with the source IP override and timeout; every controller request
    /// in this class goes through it, and Initialize, ReinitializeFetcher, ResetConnection and
    /// CleanUp act on this one object.
    /// </summary>
    private readonly ControllerCoreApi _coreApi = new(overrideSrcIpProvider, connectionTimeout);
    /// <summary>
    /// Assigned only in RunDeviceClaimsUpdateAsync and replayed by
    /// StartScheduledDeviceClaimUpdateAsync, so both lists are null until a first update has run.
    /// </summary>
    private List<OnDemandClaimContract> _onDemandClaims;
    private List<DeviceScriptChecksumContract> _deviceScriptChecksums;

    /// <summary>
    /// Raised only from UpdateEntitlementTokensAsync, when authorization returns no entitlement
    /// tokens but carries profile settings that are admin-controlled and forced.
    /// </summary>
    public event Func<ProfileSettingsContract, Task> OnForceProfileSettingsAsync;

    public bool IsInitialized => _coreApi.IsInitialized;

    /// <summary>
    /// Cleans the core API connection state first, then the device claims handler state.
    /// </summary>
    public void CleanUp()
    {
        _coreApi.CleanUp();
        _deviceClaimsHandler.CleanUp();
    }

    public void ResetConnection() => _coreApi.ResetConnection();

    public void Initialize(ControllerUrl controllerUrl, string caCertificate) =>
        _coreApi.Initialize(controllerUrl, caCertificate);

    /// <summary>
    /// Reuses the CA certificate the certificate provider holds now, so after
    /// MigrateNextCaCertificate the fetcher is rebuilt with the migrated CA.
    /// </summary>
    public void Reinitialize(ControllerUrl controllerUrl, int apiVersion) =>
        _coreApi.ReinitializeFetcher(
            controllerUrl, apiVersion, _certificateProvider.CaCertificate);

    public ProviderNameObject FetchIdentityProviderByName(string name) =>
        _coreApi.GetIdentityProviderByName(name);

    public ProviderNameObject FetchIdentityProviderById(Guid id) =>
        _coreApi.GetIdentityProviderById(id);

    public async Task RunDeviceClaimsUpdateAsync(
        List<OnDemandClaimContract> onDemandClaims,
        List<DeviceScriptChecksumContract> deviceScriptChecksums,
        Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        // Ensure in case of scheduled device claim updates
        _onDemandClaims = onDemandClaims;
        // These assignments happen before the handler starts, so a scheduled run triggered while
        // this update is still in progress already sees the new lists.
        _deviceScriptChecksums = deviceScriptChecksums;

        await _deviceClaimsHandler.StartDeviceClaimsUpdateAsync(
            onDemandClaims, deviceScriptChecksums, downloadFunction);
    }

    public async Task StartScheduledDeviceClaimUpdateAsync()
    {
        Log.Debug("Starting a scheduled device claim update");

        // The lambda reads the token provider's claims token when scripts are downloaded, unlike
        // the post-authentication run, which downloads with the token from that authentication.
        await _deviceClaimsHandler.StartDeviceClaimsUpdateAsync(
            _onDemandClaims,
            _deviceScriptChecksums,
            scriptsToDownload => _coreApi.DownloadScripts(
                _tokenProvider.ClaimsToken, scriptsToDownload));
    }

    /// <summary>
    /// Looks up a stored on-boarding cookie for this CA, provider and device, requests a claims
    /// token with it, and hands the result to HandlePostAuthenticationAsync, which may store a new
    /// cookie.
    /// </summary>
    public async Task<PostAuthenticationResponse> UpdateClaimsTokenAsync(
        IdentityProvider provider)
    {
        Log.Info("Retrieving claims token.");
        // Can be null; then no cookie is sent, and HandlePostAuthenticationAsync tries again to
        // build the key from the username in the new claims token.
        var cookieKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
            _certificateProvider.CaCertificate, provider, _systemInformationProvider.DeviceInfo);
        string cookie = null;

        if (cookieKey != null)
        {
            // The cookie is fetched for every call to UpdateClaimsTokenAsync, regardless of
            // authentication type or if it failed or not. A failed authentication can still
            // produce a new cookie. An alternative approach is to store the cookies in memory for
            // the duration of the authentication.
            Log.Info($"Fetching on-boarding cookie for '{cookieKey}' from secure storage.");
            cookie = _secureStorage.FetchOnBoardingCookie(cookieKey);
            if (string.IsNullOrEmpty(cookie))
            {
                Log.Info("No on-boarding cookie found.");
                // An empty stored value is turned into null so the core API sees the same value as
                // when no key exists.
                cookie = null;
            }
            else
            {
                Log.Info($"On-boarding cookie available for '{cookieKey}'.");
            }
        }

        // Failures from the core API are not caught here and reach the caller; the provider token
        // is then not discarded.
        AuthenticationData authenticationData = _coreApi.GetClaimsToken(
            provider, _systemInformationProvider.DeviceInfo, _tokenProvider.ClaimsToken, cookie);
        PostAuthenticationResponse response = await HandlePostAuthenticationAsync(
            authenticationData, cookieKey);

        // Discard the access token, but not the refresh token, to ensure that the new token from
        // VPN re-authentication is used.
        provider.DiscardToken(false);

        return response;
    }

    /// <summary>
    /// Authorizes with the current claims token and device claims token. Only a non-empty token
    /// list replaces the stored authorization data; an empty list keeps the previous data and may
    /// only force profile settings.
    /// </summary>
    public async Task<AuthorizationData> UpdateEntitlementTokensAsync()
    {
        Log.Info("Retrieving entitlement tokens.");

        AuthorizationData authorizationData = _coreApi.Authorize(
            _tokenProvider.ClaimsToken, _deviceClaimsHandler.DeviceClaimsToken);

        if (authorizationData.Tokens.Count > 0)
        {
            Log.Info($"{authorizationData.Tokens.Count} new entitlement token(s) retrieved.");

            // The query module only needs the policy name.
            SortedSet<string> policies = [];

            foreach (SiteEntitlements siteEntitlements in authorizationData.SiteEntitlements)
            {
                Log.Info(siteEntitlements.ToEntitlementLogString());
                // Policy names from all sites go into one sorted set, so duplicates collapse and
                // the log is ordered: a site with {b, a} and one with {a} log "a, b". The set is
                // only logged.
                policies.UnionWith(siteEntitlements
                    .Entitlements
                    .SelectMany(entitlement => entitlement.PolicyNames)
                    .ToHashSet());
            }

            Log.Info($"Policies: {string.Join(", ", policies)}");

            // Ringfence rules, PAC URL, DNS suffix, client and profile settings and help URL are
            // only logged here; they reach the rest of the client as part of the authorization
            // data stored at 210.
            List<RingfenceRuleContract> ringfenceRules = authorizationData.RingfenceRules;

            if (ringfenceRules is { Count: > 0 })
            {
                Log.Info($"{ringfenceRules.Count} Ringfence Rules are received.");
            }

            string proxyAutoConfigUrl = authorizationData.ProxyAutoConfigUrl;

            if (!string.IsNullOrEmpty(proxyAutoConfigUrl))
            {
                string not = authorizationData.ProxyAutoConfigPersist ? "" : "not";
                Log.Info(
                    $"Proxy Auto Config '{proxyAutoConfigUrl}' is received. It will {not} persist.");
            }

            string trustedNetworkCheckDnsSuffix = authorizationData.TrustedNetworkCheckDnsSuffix;

            if (!string.IsNullOrEmpty(trustedNetworkCheckDnsSuffix))
            {
                Log.Info(
                    $"Trusted Network Check for DNS Suffix '{trustedNetworkCheckDnsSuffix}' is received.");
            }

            if (authorizationData.ClientSettings != null)
            {
                Log.Info($"Client settings received: {authorizationData.ClientSettings}");
            }

            if (authorizationData.ProfileSettings != null)
            {
                Log.Info($"Profile configuration received: {authorizationData.ProfileSettings}");
            }

            if (!string.IsNullOrEmpty(authorizationData.HelpUrl))
            {
                Log.Info($"Custom help URL received: {authorizationData.HelpUrl}");
            }

            // Stored after logging, and only on the branch that received entitlement tokens.
            _tokenProvider.AuthorizationData = authorizationData;
        }
        else
        {
            // Authorization failure, likely due to a Stop Policy. Update the Profile configuration
            // to make sure that it is in the expected state.

            if (authorizationData.ProfileSettings is { ControlledByAdmin: true, Force: true })
            {
                Log.Info("Received profile configuration with authorization failure, usually " +
                         $"triggered by a Stop Policy: {authorizationData.ProfileSettings}");
                // Awaited with ConfigureAwait(false), so the rest of this method may continue on a
                // pool thread.
                await OnForceProfileSettingsAsync
                    .InvokeAsync(authorizationData.ProfileSettings)
                    .ConfigureAwait(false);
            }
        }

        // Runs for both branches, so even an authorization without entitlement tokens can replace
        // the claims token.
        if (authorizationData.ClaimsToken != null)
        {
            // The new claim token may have new claims, we need to replace the existing
            _tokenProvider.ClaimsToken = authorizationData.ClaimsToken;
        }

        return authorizationData;
    }

    /// <summary>
    /// Returns false both when no claims token with a distinguished name exists and when retrieval
    /// fails, but only the first case marks the claims token as expired.
    /// </summary>
    public bool UpdateVpnCertificate()
    {
        Log.Info("Retrieving VPN certificate.");

        // A certificate cannot be requested without a claims token
        if (string.IsNullOrEmpty(_tokenProvider.ClaimsToken?.Info.DistinguishedName))
        {
            // Mandatory reauthentication
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            // Marking the token expired here is what separates the missing-token case from a
            // failed retrieval, which leaves the token validity unchanged.
            return false;
        }

        if (!RetrieveVpnCertificate())
        {
            Log.Warn("RetrieveVpnCertificate failed");
            // Mandatory reauthentication
            return false;
        }

        return true;
    }

    /// <summary>
    /// Assumes ClaimsToken and its Info are non-null, which UpdateVpnCertificate checks first; the
    /// storage name combines the controller URL and the distinguished name, so certificates are
    /// kept per controller and user.
    /// </summary>
    private bool RetrieveVpnCertificate()
    {
        string distinguishedName = _tokenProvider.ClaimsToken.Info.DistinguishedName;
        string storageName = ControllerCertificate.CreateCertificateStorageName(
            _coreApi.ControllerUrl, distinguishedName);
        return _certificateProvider.RetrieveVpnCertificate(
            this, _secureStorage, storageName);
    }

    /// <summary>
    /// Shared tail of UpdateClaimsTokenAsync and ValidateOnBoardingOtpAsync; it reads
    /// authenticationData.ClaimsToken.Info without a null check, so it expects a successful
    /// authentication.
    /// </summary>
    private async Task<PostAuthenticationResponse> HandlePostAuthenticationAsync(
        AuthenticationData authenticationData, string onBoardingKey)
    {
        if (onBoardingKey == null)
        {
            // Try to recompute now that the claim token contains the distinguished name if it
            // could not be done immediately after authentication.
            string username = authenticationData.ClaimsToken.Info.Username;
            // This overload takes the username string instead of the identity provider, using the
            // name the controller returned.
            onBoardingKey = ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
                _certificateProvider.CaCertificate, username, _systemInformationProvider.DeviceInfo);
        }

        // Starts empty; only PasswordWarning can be filled in below.
        PostAuthenticationResponse response = new();

        // Since the authentication din't fail the token must have been assigned
        if (authenticationData.OnBoardingCookie != null && onBoardingKey != null)
        {
            // The onBoardingKey can still be null in which case there is no way to store the
            // associated cookie as it is not possible to calculate the device hash.
            Log.Info("A new on-boarding cookie received, storing");
            _secureStorage.StoreOnBoardingCookie(
                onBoardingKey, authenticationData.OnBoardingCookie);
        }

        if (authenticationData.PasswordWarning != null)
        {
            Log.Info("Password expiration warning received.");
            response.PasswordWarning = authenticationData.PasswordWarning;
        }

        Log.Info($"Authentication succeeded. Claims Token: [{authenticationData.ClaimsToken.Info}]," +
                 $" On-demand Claims: [{authenticationData.OnDemandClaims.ToArrayString()}]," +
                 $" Device Scripts: [{authenticationData.DeviceScriptChecksums.ToArrayString()}]");
        // The authentication data is stored in the token provider before the device claims update
        // is started.
        _tokenProvider.AuthenticationData = authenticationData;

        // Run device claims update in the background.
        await RunDeviceClaimsUpdateAsync(
            authenticationData.OnDemandClaims,
            authenticationData.DeviceScriptChecksums,
            scriptsToDownload => _coreApi.DownloadScripts(
                authenticationData.ClaimsToken, scriptsToDownload));

        // The device claims update has been awaited at this point, so callers get the response
        // only after it returns.
        return response;
    }

    /// <summary>
    /// Refreshes the claims token once; on an invalid-CA error it migrates to the next stored CA
    /// and tries exactly one more time, and a second failure propagates.
    /// </summary>
    public ClaimsToken RefreshClaimsToken()
    {
        try
        {
            return _coreApi.RefreshClaimsToken(_tokenProvider.ClaimsToken);
        }
        catch (CertificateInvalidException ex)
        {
            // Detected an untrusted CA on the backend, try to look for another and try again
            if ((!ex.InvalidCa) || (!MigrateNextCaCertificate()))
            {
                // Rethrown when the certificate error is not about the CA or when no next CA
                // certificate is stored.
                throw;
            }

            return _coreApi.RefreshClaimsToken(_tokenProvider.ClaimsToken);
        }
    }


    /// <summary>
    /// When there is an SSL error on the controller call the the SecureStorage keychain to look
    /// for the next CA cert that may have been preemptively stored by the ClientConfigurator for
    /// the controller url.  If one is stored it becomes the next controller CA cert for the url
    /// </summary>
    public bool MigrateNextCaCertificate()
    {
        // Order matters: the old on-boarding prefix and profile fingerprint are computed from
        // _certificateProvider.CaCertificate, so that value must only be replaced at 361, after
        // both migrations.
        var controllerUrl = _coreApi.ControllerUrl;
        Debug.Log.Info("SSL certificate of controller '" + controllerUrl.Url.Host +
                       "' was not accepted. Trying the next CA certificate stored in the system.");
        var nextCaCertificate = _secureStorage.FetchNextCaCertificate(controllerUrl.Url.Host);
        if (string.IsNullOrEmpty(nextCaCertificate))
        {
            // Without a fallback CA, no forced certificate update is set, and callers rethrow the
            // original error.
            _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
            // No certificate to fall back
            Debug.Log.Info("No next CA certificate found.");
            return false;
        }

        // Same controller URL, new CA, so the retry in the caller talks to the controller with the
        // next certificate.
        _coreApi.Initialize(controllerUrl, nextCaCertificate);

        Debug.Log.Info("Next CA certificate is in use. Migrating storage.");
        MigrateProfilesCaFingerprints(nextCaCertificate);
        string oldOnBoardingPrefix = ControllerOnBoarding.GetOnBoardingPrefix(
            _certificateProvider.CaCertificate);
        // The on-boarding cookie is stored with the CA certificate fingerprint in the key. It is
        // therefore necessary to store them again with the new CA certificate.
        string newOnBoardingPrefix = ControllerOnBoarding.GetOnBoardingPrefix(nextCaCertificate);
        _secureStorage.MigrateNextCaCertificate(
            controllerUrl.Url.Host, oldOnBoardingPrefix, newOnBoardingPrefix);
        _certificateProvider.CaCertificate = nextCaCertificate;
        // After a CA change the VPN certificate is marked for a forced update.
        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
        return true;
    }

    /// <summary>
    /// Returns true only for a non-null seed; IO and HTTP failures are logged and give false with
    /// otpSeed null, while other exceptions propagate. The password is sent only for a
    /// CredentialProvider, otherwise null.
    /// </summary>
    public bool InitializeOtpSeed(IdentityProvider identityProvider, Guid providerId,
        out IOtpSeed otpSeed)
    {
        Log.Info($"Initializing OTP seed for {providerId}");
        otpSeed = null;

        try
        {
            otpSeed = _coreApi.InitializeOtpSeed(
                _tokenProvider.ClaimsToken,
                providerId,
                (identityProvider as CredentialProvider)?.Credentials.Password);

            if (otpSeed != null)
            {
                return true;
            }
        }
        catch (IOException ex)
        {
            Log.Error("Connection to controller during OTP seed initialization " +
                      $"has failed. Reason: {ex.Message}");
        }
        catch (HttpException ex)
        {
            Log.Error(
                "Request to controller during OTP initialization has been rejected." +
                $" Reason: (HTTP {ex.StatusCode}) {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Unlike InitializeOtpSeed, failures are thrown: IO errors carry their own message, HTTP
    /// rejections the generic internal error text, and an invalid CA triggers one migration and
    /// retry.
    /// </summary>
    public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider)
    {
        Log.Info("Initializing on-boarding OTP seed.");

        try
        {
            // Seed initialization does not require a claims token. thus it is ok to do these two
            // steps in two different calls.
            return _coreApi.InitializeOnBoardingOtpSeed(provider, _systemInformationProvider.DeviceInfo);
        }
        catch (CertificateInvalidException ex)
        {
            // Detected an untrusted CA on the backend, try to look for another and try again
            if ((!ex.InvalidCa) || (!MigrateNextCaCertificate()))
            {
                throw;
            }

            // Seed initialization does not require a claims token. thus it is ok to do these two
            // steps in two different calls.
            return _coreApi.InitializeOnBoardingOtpSeed(provider, _systemInformationProvider.DeviceInfo);
        }
        catch (IOException ex)
        {
            Log.Error("Connection to controller during on-boarding OTP seed initialization " +
                      $"has failed. Reason: {ex.Message}");
            throw new ErrorMessageException(ex.Message);
        }
        catch (HttpException ex)
        {
            const string message = "Request to controller during on-boarding OTP " +
                                   "initialization has been rejected.";
            Log.Error($"{message} Reason: (HTTP {ex.StatusCode}) {ex.Message}");
            throw new ErrorMessageException(DisplayMessages.InternalError);
        }
    }

    /// <summary>
    /// Sends the on-boarding OTP, retrying once after a CA migration; returns null if the user
    /// canceled after the controller accepted, otherwise the post-authentication response. HTTP
    /// errors are mapped to specific exceptions below.
    /// </summary>
    public async Task<PostAuthenticationResponse> ValidateOnBoardingOtpAsync(
        IdentityProvider identityProvider, IOtpSeed seed, string otp, Func<bool> isCanceled)
    {
        Log.Info("Sending on-boarding OTP to controller.");
        try
        {
            // If the seed has the information of sending the password use the password
            if (seed is PushOtp { SendPassword: true } &&
                identityProvider is CredentialProvider credentialProvider)
            {
                // For a push seed that asks for the password, the password is sent in place of the
                // entered OTP.
                otp = credentialProvider.Credentials.Password;
            }

            // State is set only for a RADIUS challenge, and the timeout is 0 unless the seed
            // carries one.
            string state = (seed as RadiusChallenge)?.State;
            AuthenticationData authenticationData;

            try
            {
                authenticationData = _coreApi.OnBoardWithOtp(
                    identityProvider, _tokenProvider.ClaimsToken, _systemInformationProvider.DeviceInfo,
                    otp, state, (seed as OtpSeedWithTimeout)?.Timeout ?? 0);
            }
            catch (CertificateInvalidException ex)
            {
                // Detected an untrusted CA on the backend, try to look for another and try again
                if ((!ex.InvalidCa) || (!MigrateNextCaCertificate()))
                {
                    throw;
                }

                authenticationData = _coreApi.OnBoardWithOtp(
                    identityProvider, _tokenProvider.ClaimsToken, _systemInformationProvider.DeviceInfo,
                    otp, state, (seed as OtpSeedWithTimeout)?.Timeout ?? 0);
            }

            // Computed after the request so that it uses the CA certificate in effect after a
            // possible migration during the retry.
            string onBoardingKey =
                ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
                    _certificateProvider.CaCertificate, identityProvider, _systemInformationProvider.DeviceInfo);

            // Cancellation is honored only when a cookie key exists; with a null key the result is
            // processed as a normal success even if canceled.
            if (isCanceled() && onBoardingKey != null)
            {
                // Since the on-boarding has been accepted it is still possible to store the
                // cookie and then let the user re-authenticate in the same way as if the on-
                // boarding had not been accepted.
                Log.Info("On-boarding with OTP succeeded but the user had canceled the OTP. " +
                         "Discarding the authentication response but storing the on-boarding cookie.");
                _secureStorage.StoreOnBoardingCookie(
                    onBoardingKey, authenticationData.OnBoardingCookie);
                // Null tells the caller the on-boarding was canceled; the authentication data is
                // not stored and no device claims update runs.
                return null;
            }

            Log.Info("Successfully on-boarded with OTP.");
            PostAuthenticationResponse response = await HandlePostAuthenticationAsync(
                authenticationData, onBoardingKey);
            // The on-boarding authentication uses the stored token from the initial authentication.
            // Discard the access token, but not the refresh token, so that the token of the new
            // authentication is used after the on-boarding authentication. If the authentication
            // is successful there is no issue, but if not then a new token needs to be acquired,
            // which can cause issues if the old token is used.
            identityProvider.DiscardToken(false);
            return response;
        }
        catch (HttpException ex) when (ex is not HttpPreconditionFailedException)
        {
            string message = null;
            // The server's error body is parsed only for 401 responses; for other statuses message
            // stays null.
            if (ex.StatusCode == HttpStatusCodes.HttpUnauthorized)
            {
                AuthenticationErrorContract response =
                    Serializer.ToObject<AuthenticationErrorContract>(ex.Body);

                // A "Login" failure type means the initial authentication behind the on-boarding
                // expired.
                if (response.FailureType == "Login")
                {
                    Log.Info("On-boarding OTP authentication has failed because the initial " +
                             "authentication has expired.");
                    // The following re-authentication needs a new token
                    identityProvider.DiscardToken(false);
                    throw new OnBoardingLoginException();
                }

                message = response.Message;
            }

            // A RADIUS challenge with 401 or 500 asks the caller to restart the challenge; this
            // check runs before the invalid-input check, so those statuses never reach the OTP
            // error message.
            if (!string.IsNullOrEmpty((seed as RadiusChallenge)?.State) &&
                ex.StatusCode is
                    HttpStatusCodes.HttpUnauthorized or
                    HttpStatusCodes.HttpInternalServerError)
            {
                throw new RadiusReinitializeException(ex, message);
            }

            Log.Warn($"Request to controller during on-boarding OTP authentication has been rejected." +
                     $" Reason: (HTTP {ex.StatusCode}) {ex.Message}");
            // Statuses that are not invalid input are rethrown as the original HttpException.
            if (!HttpResponseCode.IsHttpErrorInvalidInput(ex.StatusCode))
            {
                throw;
            }

            bool isPush = seed is PushOtp;
            bool isFIDO2 = seed is FIDO2Otp;
            // True is passed for invalid input because only invalid-input statuses get here.
            string errorMessage = ControllerOtp.GetOtpErrorMessage(isPush, isFIDO2, true);
            throw new ErrorMessageException(errorMessage, message);
        }
    }

    /// <summary>
    /// Not async: every outcome is either a completed task or an exception thrown directly at the
    /// call, before any task is returned.
    /// </summary>
    public Task ValidateOtpAsync(IdentityProvider identityProvider,
        OtpRequestInformation info, Func<bool> isCanceled)
    {
        Log.Info($"Sending OTP pin to controller. {info}");

        // Checked before any request so an uninitialized controller gives the connection error
        // rather than a core API failure.
        if (!_coreApi.IsInitialized)
        {
            throw new ErrorMessageException(DisplayMessages.ControllerConnectionError);
        }

        if (info.SendPassword)
        {
            if (identityProvider is CredentialProvider credentialProvider)
            {
                info.Otp = credentialProvider.Credentials.Password;
            }
            else
            {
                // A fixed "push" value is sent when the password is requested but the provider has
                // no credentials.
                info.Otp = "push";
            }
        }

        try
        {
            ClaimsToken token = _coreApi.GetOtpAuthenticationClaimsToken(
                _tokenProvider.ClaimsToken, info);
            // Checked after the request, so a token obtained after the user canceled is dropped
            // and the stored token stays as it was.
            if (isCanceled())
            {
                Log.Info($"Successfully got a new claims token with OTP for " +
                         $"{info.RemedyProperties.ClaimSuffix} but the OTP was canceled " +
                         "by user, so discarding it.");
                return Task.CompletedTask;
            }

            if (token != null)
            {
                Log.Info($"Successfully got a new claims token with OTP for " +
                         $"{info.RemedyProperties.ClaimSuffix}.");
                _tokenProvider.ClaimsToken = token;
                return Task.CompletedTask;
            }

            // A null token without an exception is reported as an internal error.
            throw new ErrorMessageException(DisplayMessages.InternalError);
        }
        catch (IOException ex)
        {
            Log.Error($"Connection to controller during OTP authentication has failed. " +
                      $"Reason: {ex.Message}");
            throw new ErrorMessageException(ex.Message);
        }
        catch (HttpException ex)
        {
            string message = null;
            if (ex.StatusCode == HttpStatusCodes.HttpUnauthorized)
            {
                RestErrorContract response =
                    Serializer.ToObject<RestErrorContract>(ex.Body);
                message = response.Message;
            }

            // Uses the request's state rather than the seed type to detect a RADIUS challenge,
            // with the same 401 or 500 rule as on-boarding.
            if (info.State != null && ex.StatusCode is
                    HttpStatusCodes.HttpUnauthorized or
                    HttpStatusCodes.HttpInternalServerError)
            {
                throw new RadiusReinitializeException(ex, message);
            }

            Log.Error($"Request to controller during OTP authentication has been rejected." +
                      $" Reason: (HTTP {ex.StatusCode}) {ex.Message}");

            // Unlike on-boarding, every HTTP status ends as an ErrorMessageException; invalidInput
            // only picks the message variant.
            bool invalidInput = HttpResponseCode.IsHttpErrorInvalidInput(ex.StatusCode);
            string errorMessage = ControllerOtp.GetOtpErrorMessage(
                info.Push, info.FIDO2, invalidInput);
            throw new ErrorMessageException(errorMessage, message);
        }
        catch (InvalidClaimsTokenException ex)
        {
            Log.Warn($"Claims token update failed: {ex.Message}");
            throw new ErrorMessageException(DisplayMessages.InvalidClaimsToken);
        }
    }

    /// <summary>
    /// Reports failure through the out error message instead of throwing; only the HTTP, IO and
    /// claims token exceptions below are converted, and anything else propagates.
    /// </summary>
    public bool ValidateEnterPassword(EnterPasswordInfo info, out ErrorMessage errorMessage)
    {
        Log.Info($"Sending Password to controller. {info}]");

        errorMessage = null;

        if (!_coreApi.IsInitialized)
        {
            errorMessage = new ErrorMessage(DisplayMessages.ControllerConnectionError);
            return false;
        }

        try
        {
            ClaimsToken token = _coreApi.GetEnterPasswordClaimsToken(
               _tokenProvider.ClaimsToken, info);
            if (token != null)
            {
                Log.Info($"Successfully got a new claims token with Password for " +
                         $"{info.RemedyProperties.ClaimSuffix}.");
                _tokenProvider.ClaimsToken = token;
                return true;
            }


            errorMessage = new ErrorMessage(DisplayMessages.InternalError);
        }
        catch (HttpException ex)
        {
            Log.Error($"Request to controller during Password authentication has been rejected. " +
                      $"Reason: (HTTP {ex.StatusCode}) {ex.Message}");
            string displayMessage = DisplayMessages.InternalError;

            // For invalid input the message follows the sent material in a fixed priority: SAML
            // token first, then signed data, else password; with both a SAML token and signed
            // data, SamlFailed is shown. Other statuses keep the internal error text.
            if (HttpResponseCode.IsHttpErrorInvalidInput(ex.StatusCode))
            {
                if (!string.IsNullOrEmpty(info.SamlToken))
                {
                    displayMessage = DisplayMessages.SamlFailed;
                }
                else if (info.SignedData != null)
                {
                    displayMessage = DisplayMessages.CertificateFailed;
                }
                else
                {
                    displayMessage = DisplayMessages.InvalidPassword;
                }
            }

            errorMessage = new ErrorMessage(displayMessage);
        }
        catch (IOException ex)
        {
            Log.Error($"Connection to controller during Password authentication has failed. " +
                      $"Reason: {ex.Message}");
            errorMessage = new ErrorMessage(ex.Message);
        }
        catch (InvalidClaimsTokenException ex)
        {
            Log.Warn($"Claims token update failed: {ex.Message}");
            errorMessage = new ErrorMessage(DisplayMessages.InvalidClaimsToken);
        }
        // Reached after any failure, including a null token at 647, with errorMessage always set.
        return false;
    }

    /// <summary>
    /// The zip file is deleted whether the upload succeeds or fails; an upload exception still
    /// propagates after the delete.
    /// </summary>
    public async Task UploadLogsAsync(string id, string hostname, string zipPath)
    {
        try
        {
            await _coreApi.UploadLogsAsync(
                    _tokenProvider.ClaimsToken, zipPath, id, hostname)
                .ConfigureAwait(false);
        }
        finally
        {
            File.Delete(zipPath);
        }
    }

    /// <summary>
    /// Must run while _certificateProvider.CaCertificate still holds the old CA, since that value
    /// is the current fingerprint; nothing is migrated if either certificate yields no thumbprint.
    /// </summary>
    private void MigrateProfilesCaFingerprints(string nextCaCertificate)
    {
        // Profiles are matched by lowercase SHA-256 thumbprints of the CA certificates.
        string next = nextCaCertificate?.GetSha256ThumbprintLower();
        string current = _certificateProvider.CaCertificate?.GetSha256ThumbprintLower();

        if (next == null || current == null)
        {
            return;
        }

        _setup.MigrateProfilesCaFingerprints(current, next);
    }

    /// <summary>
    /// These wrappers pass the claims token current at the time of the call; CA fetching by URL is
    /// the only one that needs no token.
    /// </summary>
    public string SignVpnCertificate(string rsaPublicKey) =>
        _coreApi.SignVpnCertificate(_tokenProvider.ClaimsToken, rsaPublicKey);

    public string GetCaCertificate(ControllerUrl controllerUrl) =>
        _coreApi.GetCaCertificate(controllerUrl);

    public string GetNextCaCertificate() =>
        _coreApi.GetNextCaCertificate(_tokenProvider.ClaimsToken);

    public void Logout() => _coreApi.Logout(_tokenProvider.ClaimsToken);
}
