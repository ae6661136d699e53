/*
 * Wraps one controller fetcher at a time behind a fixed set of calls: sign-in and claims tokens,
 * authorization, OTP seeds and on-boarding, password and OTP remedies, VPN certificate signing, CA
 * certificates, device scripts, log upload and logout. The factory builds each fetcher from an API
 * version, the controller URL, the source IP override read at creation time, a CA certificate and
 * the connection timeout. ReinitializeFetcher swaps fetchers only after the new one connects.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Factory;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// Holds the fetcher of the current controller and hands each call to it. Initialize replaces
    /// the fetcher; until then, and after CleanUp, a call throws InvalidOperationException.
    /// </summary>
    public class ControllerCoreApi
    {
        /// <summary>
        /// Read each time a fetcher is created, so a changed override applies only to fetchers
        /// built afterwards.
        /// </summary>
        private readonly OverrideSrcIpProvider _overrideSrcIpProvider;
        /// <summary>
        /// Passed to every fetcher the factory builds; it never changes after construction.
        /// </summary>
        private readonly int _connectionTimeout;
        /// <summary>
        /// One factory serves every fetcher of this instance, including the short-lived one in
        /// GetCaCertificate.
        /// </summary>
        private readonly ControllerFetcherFactory _fetcherFactory = new();
        /// <summary>
        /// This instance owns the fetcher and disposes it when it is replaced or cleaned up.
        /// </summary>
        private IControllerFetcher? _fetcher;

        public ControllerCoreApi(OverrideSrcIpProvider overrideSrcIpProvider, int connectionTimeout)
        {
            _overrideSrcIpProvider = overrideSrcIpProvider;
            _connectionTimeout = connectionTimeout;
        }

        /// <summary>
        /// ControllerUrl may still name the last controller after CleanUp even though this is
        /// false.
        /// </summary>
        public bool IsInitialized => _fetcher != null;
        /// <summary>
        /// Null until the first successful ReinitializeFetcher; a failed connect never sets it, and
        /// CleanUp leaves it unchanged.
        /// </summary>
        public ControllerUrl ControllerUrl { get; private set; }

        /// <summary>
        /// All delegating calls go through here. ResetConnection and CleanUp read the field
        /// directly instead, so they do nothing when no fetcher is held.
        /// </summary>
        private IControllerFetcher Fetcher =>
            _fetcher ?? throw new InvalidOperationException("The controller connection is not initialized.");

        /// <summary>
        /// A second call does nothing, because the field is already null.
        /// </summary>
        public void CleanUp()
        {
            _fetcher?.Dispose();
            _fetcher = null;
        }

        /// <summary>
        /// Does nothing when no fetcher is held, unlike the calls that go through Fetcher.
        /// </summary>
        public void ResetConnection() => _fetcher?.ResetConnection();

        /// <summary>
        /// Always uses the factory's SupportedApi; a caller needing another version calls
        /// ReinitializeFetcher directly.
        /// </summary>
        public void Initialize(ControllerUrl controllerUrl, string caCertificate) =>
            ReinitializeFetcher(controllerUrl, ControllerFetcherFactory.SupportedApi, caCertificate);

        /// <summary>
        /// The new fetcher connects first, so a controller whose certificate the CA does not
        /// confirm throws here and the previous fetcher stays.
        /// </summary>
        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCertificate)
        {
            // Built before anything is torn down, so a failure while creating it leaves the
            // current fetcher in use.
            var fetcher = CreateFetcher(controllerUrl, apiVersion, caCertificate);
            try
            {
                fetcher.Connect();
            }
            catch
            {
                // The unconnected fetcher is disposed on any connect failure, and the bare throw
                // rethrows the original exception with its stack trace.
                fetcher.Dispose();
                throw;
            }

            // Order matters here: disposing the old fetcher any earlier would leave the instance
            // empty whenever the new connect failed. For example, switching from A to B keeps A
            // usable if B's connect throws.
            CleanUp();
            _fetcher = fetcher;
            // Set last, so it names the controller of the fetcher that actually connected.
            ControllerUrl = controllerUrl;
        }

        /// <summary>
        /// caCertificate is null only for GetCaCertificate's probe; the reinitialize path passes
        /// its string.
        /// </summary>
        private IControllerFetcher CreateFetcher(ControllerUrl controllerUrl, int apiVersion, string? caCertificate) =>
            _fetcherFactory.CreateControllerFetcher(apiVersion, controllerUrl, _overrideSrcIpProvider.OverrideSrcIp,
                caCertificate, _connectionTimeout);

        public ProviderNameObject GetIdentityProviderByName(string name) => Fetcher.GetProviderByName(name);

        public ProviderNameObject GetIdentityProviderById(Guid id) => Fetcher.GetProviderById(id);

        public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload) =>
            Fetcher.DownloadScripts(claimsToken, scriptsToDownload);

        /// <summary>
        /// onBoardingCookie may be null and is handed on as given.
        /// </summary>
        public AuthenticationData GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string? onBoardingCookie) =>
            Fetcher.GetClaimsToken(provider, deviceInfo, claimsToken, onBoardingCookie);

        public AuthorizationData Authorize(ClaimsToken claimsToken, DeviceClaimsToken? deviceClaimsToken) =>
            Fetcher.Authorize(claimsToken, deviceClaimsToken);

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken) => Fetcher.RefreshClaimsToken(claimsToken);

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string? password) =>
            Fetcher.InitializeOtpSeed(claimsToken, providerId, password);

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo) =>
            Fetcher.InitializeOnBoardingOtpSeed(provider, deviceInfo);

        /// <summary>
        /// The OTP, RADIUS state and extraTimeout go to the fetcher untouched.
        /// </summary>
        public AuthenticationData OnBoardWithOtp(IdentityProvider provider, ClaimsToken claimsToken, DeviceInfo deviceInfo, string otp, string? onBoardingRadiusState, int extraTimeout) =>
            Fetcher.OnBoardWithOtp(provider, claimsToken, deviceInfo, otp, onBoardingRadiusState, extraTimeout);

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info) =>
            Fetcher.GetOtpAuthenticationClaimsToken(claimsToken, info);

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info) =>
            Fetcher.GetEnterPasswordClaimsToken(claimsToken, info);

        public string SignVpnCertificate(ClaimsToken claimsToken, string publicKey) =>
            Fetcher.SignVpnCertificate(claimsToken, publicKey);

        /// <summary>
        /// The CA is not known yet, so a fetcher of its own, trusting no CA in particular, asks for
        /// it; the caller pins the answer by its fingerprint. The current fetcher stays.
        /// </summary>
        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            // The using statement disposes this probe fetcher whether the call returns or throws.
            // Connect is never called on it, and _fetcher is left as it was.
            using var fetcher = CreateFetcher(controllerUrl, ControllerFetcherFactory.SupportedApi, null);
            return fetcher.GetCaCertificate();
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken) => Fetcher.GetNextCaCertificate(claimsToken);

        /// <summary>
        /// A missing fetcher throws at the call, before any task exists; upload failures surface
        /// from the returned task.
        /// </summary>
        public Task UploadLogsAsync(ClaimsToken claimsToken, string filePath, string id, string hostname) =>
            Fetcher.UploadLogsAsync(claimsToken, filePath, id, hostname);

        /// <summary>
        /// Keeps the fetcher; disposing it is the separate CleanUp step.
        /// </summary>
        public void Logout(ClaimsToken claimsToken) => Fetcher.Logout(claimsToken);
    }
}
