using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Components.Controller
{
    public partial class ControllerLogic
    {
        /// <summary>
        /// One pass of the refresh work, each step only when its Should* check holds: connect,
        /// switch to the next CA when the current one was refused, turn the token validities into
        /// a token update status, then renew, refresh or update the claims token, update the
        /// entitlement tokens, the VPN certificate, look for a next CA, and collect device claims
        /// on their timer. Errors not handled here go to ProcessAsync, which retries later.
        /// </summary>
        private async Task InternalProcessAsync(Time currentTime)
        {
            if (ShouldInitialize())
            {
                Log.Info($"Connecting to controller '{_controllerUrl}'.");
                _controllerApi.Initialize(_controllerUrl, _certificateProvider.CaCertificate);
            }

            if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
            {
                _controllerApi.MigrateNextCaCertificate();
            }

            EvaluateTokenValidity();

            if (_tokenUpdateStatus == TokenUpdateStatus.StartTokenRenewal)
            {
                await StartTokenRenewalAsync().ConfigureAwait(false);
            }

            if (ShouldRefreshClaimsToken())
            {
                RefreshClaimsToken();
            }

            if (ShouldUpdateClaimsToken())
            {
                await UpdateClaimsTokenAsync().ConfigureAwait(false);
            }

            if (ShouldUpdateEntitlementToken())
            {
                await UpdateEntitlementTokensAsync().ConfigureAwait(false);
            }

            if (ShouldUpdateVpnCertificate() && !_controllerApi.UpdateVpnCertificate())
            {
                Log.Warn($"VPN certificate could not be updated from controller '{_controllerUrl}'.");
            }

            if (ShouldCheckNextCaCertificate())
            {
                _certificateProvider.RetrieveNextCaCertificate(_controllerUrl, _controllerApi);
                _checkNextCaCertificate = false;
            }

            if (ShouldUpdateDeviceClaims(currentTime))
            {
                _updateDeviceClaimsRetryTimer.RestartTimer(currentTime);
                await _controllerApi.StartScheduledDeviceClaimUpdateAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A claims token set elsewhere (Ok) is taken as Valid. An expiring one is refreshed, an
        /// expired one updated or renewed, and stale entitlement tokens updated. Nothing changes
        /// while a renewal or MFA prompt is open or an update is already queued.
        /// </summary>
        private void EvaluateTokenValidity()
        {
            if (TokenRenewalOngoingOrWaitingForMfa() || _tokenUpdateStatus is TokenUpdateStatus.StartTokenRenewal or TokenUpdateStatus.UpdateClaimsToken)
            {
                return;
            }

            switch (_tokenProvider.ClaimsTokenValidity)
            {
                case TokenValidity.Ok:
                    _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
                    break;
                case TokenValidity.Expiring:
                case TokenValidity.NeedsRefresh:
                    _tokenUpdateStatus = TokenUpdateStatus.RefreshClaimsToken;
                    return;
                case TokenValidity.Expired:
                    UpdateOrRenewClaimsToken();
                    return;
            }

            if (_tokenUpdateStatus == TokenUpdateStatus.NoUpdate &&
                _tokenProvider.EntitlementTokensValidity is TokenValidity.Expiring or TokenValidity.NeedsRefresh or TokenValidity.Expired)
            {
                _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
            }
        }

        /// <summary>
        /// A provider with a refresh token renews silently and goes on with a claims update. Else a
        /// session in fallback goes back to its profile group, and only then is the user asked.
        /// </summary>
        private async Task StartTokenRenewalAsync()
        {
            InitializeProviderHandler();
            if (await _providerHandler.RenewUsingRefreshTokenOnlyAsync().ConfigureAwait(false))
            {
                Log.Info("Identity provider token renewed with its refresh token.");
                _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
                return;
            }

            if (OnRefreshSelectedProfile?.Invoke() == true)
            {
                Log.Info("Sign-in expired on a fallback profile. Reconnecting to the profile group instead.");
                _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
                return;
            }

            await InitiateTokenRenewalAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A refused refresh falls back to a claims update, and a user other than the signed-in
        /// one ends the session.
        /// </summary>
        private void RefreshClaimsToken()
        {
            Log.Info($"Refreshing claims token at '{_controllerUrl}'.");
            try
            {
                _tokenProvider.ClaimsToken = _controllerApi.RefreshClaimsToken();
            }
            catch (HttpUnauthorizedException)
            {
                Log.Info("Claims token refresh was refused. Authenticating again.");
                UpdateOrRenewClaimsToken();
                return;
            }
            catch (InvalidClaimsTokenException exception)
            {
                LogoutOnInvalidClaimsToken(exception);
                return;
            }

            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
        }

        /// <summary>
        /// Refused credentials or a sign-in that needs the browser go to a renewal prompt; an OTP
        /// demand opens the MFA renewal. A renewal prompt hears how its answer did.
        /// </summary>
        private async Task UpdateClaimsTokenAsync()
        {
            Log.Info($"Updating claims token at '{_controllerUrl}'.");
            PostAuthenticationResponse response;
            try
            {
                response = await _controllerApi.UpdateClaimsTokenAsync(_identityProvider).ConfigureAwait(false);
            }
            catch (HttpPreconditionFailedException exception)
            {
                var error = Serializer.ToObject<OnBoardingRestErrorContract>(exception.Body);
                if (error.OtpRequired)
                {
                    await HandleLoginMfaAsync(error).ConfigureAwait(false);
                    return;
                }

                Log.Warn($"On-boarding failed on the controller '{_controllerUrl}'. {error.Message}");
                OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.OnBoardingFailedError));
                return;
            }
            catch (Exception exception) when (exception is HttpUnauthorizedException or HttpSeeOtherException)
            {
                Log.Info($"Controller '{_controllerUrl}' asks to sign in again. Reason: {exception.Message}");
                _identityProvider.DiscardToken(exception is HttpUnauthorizedException);
                _tokenUpdateStatus = TokenUpdateStatus.StartTokenRenewal;
                if (exception is HttpUnauthorizedException)
                {
                    // A renewal prompt the user answered asks again.
                    await _userActionLifeCycleLogic.TokenRenewalResultAsync(new ErrorMessage(DisplayMessages.CredentialsFailed)).ConfigureAwait(false);
                }
                return;
            }
            catch (InvalidClaimsTokenException exception)
            {
                LogoutOnInvalidClaimsToken(exception);
                return;
            }

            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            await _userActionLifeCycleLogic.TokenRenewalResultAsync(null).ConfigureAwait(false);
            await HandleNewClaimsTokenAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// A refused claims token is updated first. No entitlement at all (a stop policy) ends the
        /// session, as it would have failed the login.
        /// </summary>
        private async Task UpdateEntitlementTokensAsync()
        {
            Log.Info($"Updating entitlement tokens at '{_controllerUrl}'.");
            AuthorizationData authorizationData;
            try
            {
                authorizationData = await _controllerApi.UpdateEntitlementTokensAsync().ConfigureAwait(false);
            }
            catch (HttpUnauthorizedException)
            {
                Log.Info("Claims token was refused for entitlements. Authenticating again.");
                UpdateOrRenewClaimsToken();
                return;
            }
            catch (InvalidClaimsTokenException exception)
            {
                LogoutOnInvalidClaimsToken(exception);
                return;
            }

            _tokenUpdateStatus = TokenUpdateStatus.NoUpdate;
            if (authorizationData.Tokens.Count == 0)
            {
                Log.Warn($"No entitlement token received from controller '{_controllerUrl}'.");
                OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.NoEntitlementToken));
            }
        }

        private void LogoutOnInvalidClaimsToken(InvalidClaimsTokenException exception)
        {
            Log.Warn($"Claims token update failed: {exception.Message}");
            OnLogout?.Invoke(false, new ErrorMessage(DisplayMessages.InvalidClaimsToken));
        }
    }
}
