/*
 * Declares the controller calls a session uses: setup from a URL and CA certificate, cleanup, CA
 * migration, provider lookup, claims and entitlement token updates, VPN certificate renewal and
 * on-boarding OTP. Fetching the CA certificate comes from ICaCertificateFetcher.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.Controller
{
    public interface IControllerApi : ICaCertificateFetcher
    {
        bool IsInitialized { get; }
        void Initialize(ControllerUrl controllerUrl, string caCertificate);
        void CleanUp();
        bool MigrateNextCaCertificate();
        ProviderNameObject FetchIdentityProviderByName(string name);
        Task<PostAuthenticationResponse> UpdateClaimsTokenAsync(IdentityProvider provider);
        Task<AuthorizationData> UpdateEntitlementTokensAsync();
        bool UpdateVpnCertificate();
        IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider);
        /// <summary>
        /// Cancellation arrives as a Func&lt;bool&gt; callback rather than a CancellationToken.
        /// </summary>
        Task<PostAuthenticationResponse> ValidateOnBoardingOtpAsync(IdentityProvider identityProvider, IOtpSeed seed, string otp, Func<bool> isCanceled);
    }
}
