/*
 * Declares the fetcher's controller operations: connecting and resetting the connection, issuing
 * and refreshing claims tokens, authorizing, OTP and password steps, signing the VPN certificate,
 * fetching CA certificates, looking up providers by name or id, downloading scripts, uploading
 * logs and logging out. Twelve of the eighteen calls take the current ClaimsToken, and three of
 * them return a replacement ClaimsToken. Disposal comes from IDisposable.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    /// <summary>
    /// The controller's REST calls, as ControllerFetcher makes them for one API version.
    /// </summary>
    public interface IControllerFetcher : IDisposable
    {
        void Connect();
        void ResetConnection();
        IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password);
        AuthenticationData GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string onBoardingCookie);
        ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken);
        AuthorizationData Authorize(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken);
        IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo);
        AuthenticationData OnBoardWithOtp(IdentityProvider provider, ClaimsToken claimsToken, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout);
        ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info);
        ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info);
        string SignVpnCertificate(ClaimsToken claimsToken, string publicKey);
        string GetCaCertificate();
        string GetNextCaCertificate(ClaimsToken claimsToken);
        ProviderNameObject GetProviderByName(string name);
        ProviderNameObject GetProviderById(Guid id);
        List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload);
        /// <summary>
        /// This is the only call that returns a Task; every other call returns its result directly.
        /// </summary>
        Task UploadLogsAsync(ClaimsToken claimsToken, string filePath, string id, string controllerHostname);
        void Logout(ClaimsToken claimsToken);
    }
}
