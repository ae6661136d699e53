using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    public class ControllerCoreApi
    {
        public ControllerCoreApi(OverrideSrcIpProvider overrideSrcIpProvider, int connectionTimeout)
        {
        }

        public bool IsInitialized { get; }
        public ControllerUrl ControllerUrl { get; }

        public void CleanUp()
        {
            throw new NotImplementedException();
        }

        public void ResetConnection()
        {
            throw new NotImplementedException();
        }

        public void Initialize(ControllerUrl controllerUrl, string caCertificate)
        {
            throw new NotImplementedException();
        }

        public void ReinitializeFetcher(ControllerUrl controllerUrl, int apiVersion, string caCertificate)
        {
            throw new NotImplementedException();
        }

        public ProviderNameObject GetIdentityProviderByName(string name)
        {
            throw new NotImplementedException();
        }

        public ProviderNameObject GetIdentityProviderById(Guid id)
        {
            throw new NotImplementedException();
        }

        public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
        {
            throw new NotImplementedException();
        }

        public AuthenticationData GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken, string? onBoardingCookie)
        {
            throw new NotImplementedException();
        }

        public AuthorizationData Authorize(ClaimsToken claimsToken, DeviceClaimsToken? deviceClaimsToken)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
        {
            throw new NotImplementedException();
        }

        public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string? password)
        {
            throw new NotImplementedException();
        }

        public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
        {
            throw new NotImplementedException();
        }

        public AuthenticationData OnBoardWithOtp(IdentityProvider provider, ClaimsToken claimsToken, DeviceInfo deviceInfo, string otp, string? onBoardingRadiusState, int extraTimeout)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
        {
            throw new NotImplementedException();
        }

        public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
        {
            throw new NotImplementedException();
        }

        public string SignVpnCertificate(ClaimsToken claimsToken, string publicKey)
        {
            throw new NotImplementedException();
        }

        public string GetCaCertificate(ControllerUrl controllerUrl)
        {
            throw new NotImplementedException();
        }

        public string GetNextCaCertificate(ClaimsToken claimsToken)
        {
            throw new NotImplementedException();
        }

        public Task UploadLogsAsync(ClaimsToken claimsToken, string filePath, string id, string hostname)
        {
            throw new NotImplementedException();
        }

        public void Logout(ClaimsToken claimsToken)
        {
            throw new NotImplementedException();
        }
    }
}
