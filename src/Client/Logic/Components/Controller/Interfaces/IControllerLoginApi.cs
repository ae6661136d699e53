/*
 * Declares the login side of the controller: initializing it from a URL and optional CA
 * fingerprints, signing in with LoginData, looking up a provider and starting an on-boarding OTP.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Components.Controller.Interfaces
{
    public interface IControllerLoginApi
    {
        bool IsControllerInitialized();
        /// <summary>
        /// The out parameters return the resolved identity provider and a new certificate with its
        /// fingerprint.
        /// </summary>
        void InitializeController(ControllerUrl controllerUrl, string? caFingerprint, string identityProviderName, string? nextCaFingerprint, out IdentityProvider identityProvider, out string newCertificate, out string newCertificateFingerprint);
        Task LoginAsync(LoginData loginData, AuthenticationDisplayMessages displayMessages);
        Task<ProviderNameObject> GetProviderDetailsAsync(string providerName);
        IOtpSeed InitializeOnBoardingOtpSeed();
    }
}
