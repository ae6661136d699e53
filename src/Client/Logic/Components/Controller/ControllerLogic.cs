/*
 * Drives this client's exchange with one controller. ProcessAsync runs a pass only when
 * _controllerRetryTimer has timed out, and on errors it logs and waits for the next timeout.
 * _tokenUpdateStatus is a small state machine shared by the Should* checks and by the callbacks
 * handed to UserActionLifeCycleLogic, which move it between claims-token update, renewal, MFA and
 * entitlement update. Certificate-authority failures alternate CertificationForceUpdate between
 * the next and the current CA. DisposeAsync logs out with a three-second limit and then cleans up
 * the API.
 */
using System;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Http.Exceptions;
using Shared.Ssl.Exceptions;

namespace Shared.Client.Logic.Components.Controller
{
    public partial class ControllerLogic
    {
        private readonly Types.ControllerUrl _controllerUrl;
        private readonly IdentityProvider _identityProvider;
        /// <summary>
        /// Created on first use by InitializeProviderHandler and reused after that.
        /// </summary>
        private ProviderHandler _providerHandler;

        private enum TokenUpdateStatus
        {
            NoUpdate,
            UpdateEntitlement,
            UpdateClaimsToken,
            StartTokenRenewal,
            TokenRenewalOngoing,
            RefreshClaimsToken,
            WaitingForMfa,
        }

        /// <summary>
        /// Starts as NoUpdate, the enum's default value, until a state change sets it.
        /// </summary>
        private TokenUpdateStatus _tokenUpdateStatus;

        private readonly UserActionLifeCycleLogic _userActionLifeCycleLogic;
        private readonly ITokenProvider _tokenProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly RetryTimer _controllerRetryTimer;
        private readonly RetryTimer _updateDeviceClaimsRetryTimer;
        private readonly ControllerApi _controllerApi;
        private readonly ISiteStatusProvider _siteStatusProvider;
        /// <summary>
        /// Allows a check of the next CA certificate; re-armed each time a new claims token
        /// arrives.
        /// </summary>
        private bool _checkNextCaCertificate = true;

        public event LogoutDelegate OnLogout;
        public event RefreshSelectedProfileDelegate OnRefreshSelectedProfile;
        public event Func<Task> OnCollectiveFailoverTriggeredAsync;

        public ControllerLogic(Types.ControllerUrl controllerUrl, IdentityProvider identityProvider,
            ControllerApi controllerApi, UserActionLifeCycleLogic userActionLifeCycleLogic,
            ITokenProvider tokenProvider, ICertificateProvider certificateProvider,
            ISiteStatusProvider siteStatusProvider, int updateDeviceClaimsFrequencySeconds)
        {
            _controllerUrl = controllerUrl;
            _identityProvider = identityProvider;
            _controllerApi = controllerApi;
            _siteStatusProvider = siteStatusProvider;
            _userActionLifeCycleLogic = userActionLifeCycleLogic;

            _tokenProvider = tokenProvider;
            // Both validities start as Valid, so the entitlement and device-claims checks are not
            // blocked before any token work has happened.
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Valid;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Valid;

            // Controller init timer
            _controllerRetryTimer = new RetryTimerIncreasing(minRetryTimeSeconds: 1, maxRetryTimeSeconds: 60, RetryTimer.Behavior.Inactive);

            // Device claims update timer
            _updateDeviceClaimsRetryTimer = new RetryTimer(updateDeviceClaimsFrequencySeconds, RetryTimer.Behavior.Normal);
            _certificateProvider = certificateProvider;
        }

        public async Task DisposeAsync()
        {
            try
            {
                Log.Info("Logging out from controller.");
                // Logout runs on a pool thread so that WaitAsync can stop waiting after three
                // seconds even if the call blocks.
                var logoutTask = Task.Run(() =>
                {
                    _controllerApi.Logout();
                });
                // WaitAsync throws TimeoutException when the limit passes, but the logout task is
                // not cancelled and keeps running.
                await logoutTask.WaitAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(false);  // Ignore errors
                Log.Debug("Logout successful.");
            }
            catch (TimeoutException)
            {
                Log.Info("Logout timed out after 3 seconds.");
            }
            catch (Exception exception)
            {
                Log.Info($"Logout failed. Reason: {exception.Message}");
            }

            Log.Debug("Cleaning up controller API.");
            // Runs whether logout succeeded, failed or timed out.
            _controllerApi.CleanUp();
        }

        public void ResetRetryTimer()
        {
            Log.Info("Network should be back up. Let's reset the controller retry timer.");
            _controllerRetryTimer.Reset();
        }

        public async Task ProcessAsync(Time currentTime)
        {
            // Passes are rate-limited: the method does nothing until the retry timer has timed
            // out.
            if (!_controllerRetryTimer.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // The timer is restarted before the work, so a pass that throws leaves it running
                // and delays the next attempt. Only a pass that completes resets it.
                _controllerRetryTimer.RestartTimer(currentTime);
                await InternalProcessAsync(currentTime);
                _controllerRetryTimer.Reset();
            }
            catch (CertificateInvalidException exception) when (exception.InvalidCa)
            {
                // The CA choice alternates. If the next CA was already forced and still fails, the
                // force is cleared to return to the old CA. Otherwise the next CA is forced for
                // the following pass.
                if (_certificateProvider.CertificationForceUpdate == CertificationForceUpdate.NextCaCert)
                {
                    Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted with next CA. " +
                              $"Will try with the old CA. Reason: {exception.Message}");
                    _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NoUpdate;
                    return;
                }
                Log.Error($"SSL certificate of controller '{_controllerUrl}' is not accepted. " +
                          $"Will check next CA certificate. Reason: {exception.Message}");

                _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
            }
            catch (HttpNotAcceptableException exception)
            {
                // Unlike the other errors, this one is rethrown as ApiVersionIncompatibleException
                // and leaves ProcessAsync. The remaining catches only log and return.
                throw new ApiVersionIncompatibleException(exception.Message, exception);
            }
            catch (IOErrorMessageException exception)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: {exception.Message}");
            }
            catch (HttpInternalServerError exception)
            {
                Log.Error($"Internal Server Error (HTTP 500) received from controller '{_controllerUrl}'. Message: {exception.Message}");
            }
            catch (HttpException exception)
            {
                Log.Error($"Request to controller '{_controllerUrl}' has been rejected. Reason: {exception.Message}");
            }
            catch (System.IO.IOException exception)
            {
                Log.Error($"Connection to controller '{_controllerUrl}' has failed. Reason: {exception.Message}");
            }
            catch (FormatException exception)
            {
                Log.Error($"JSON parsing error. {exception}");
            }
        }

        private void InitializeProviderHandler()
        {
            // Uses ??= so the handler is created once and not replaced on later calls.
            _providerHandler ??= _userActionLifeCycleLogic.CreateProviderHandler(_identityProvider);
        }

        private void UpdateOrRenewClaimsToken()
        {
            // An identity provider that needs UI interaction goes through renewal with the user.
            // Otherwise the claims token is updated directly.
            _tokenUpdateStatus = _identityProvider.RequireUiAction ? TokenUpdateStatus.StartTokenRenewal : TokenUpdateStatus.UpdateClaimsToken;
        }

        private async Task HandleLoginMfaAsync(Contracts.Error.OnBoardingRestErrorContract onBoardingRestErrorContract)
        {
            Log.Info($"2FA required while updating claims token at '{_controllerUrl}'.");
            // WaitingForMfa blocks ShouldUpdateVpnCertificate until one of the MFA callbacks moves
            // the status on.
            _tokenUpdateStatus = TokenUpdateStatus.WaitingForMfa;

            // The pending renewal is completed with null details before the MFA prompt is queued.
            await _userActionLifeCycleLogic.TokenRenewalResultAsync(details: null).ConfigureAwait(false);
            // Callbacks in order: a new claims token continues in HandleNewClaimsTokenAsync,
            // expiry goes back to UpdateClaimsToken, the next one logs out with an internal-error
            // message, and the last one raises OnCollectiveFailoverTriggeredAsync.
            await _userActionLifeCycleLogic.ConsumeAsync(new RenewalMfaConsumable(onBoardingRestErrorContract.OtpMessage,
                                                                               HandleNewClaimsTokenAsync,
                                                                               HandleAuthenticationForMfaExpired,
                                                                               () =>
                                                                               {
                                                                                   /* re-auth cannot be completed here. Perform logout */
                                                                                   OnLogout?.Invoke(false,
                                                                                                    new ErrorMessage(DisplayMessages.InternalError));
                                                                               },
                                                                               async () =>
                                                                               {
                                                                                   await AsyncEvent.InvokeAsync(OnCollectiveFailoverTriggeredAsync).ConfigureAwait(false);
                                                                               }));
        }

        private void HandleAuthenticationForMfaExpired()
        {
            _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
        }

        private async Task HandleNewClaimsTokenAsync(PostAuthenticationResponse authResponse)
        {
            // With no password warning, any queued PasswordExpirationAction requests are dropped.
            // Otherwise a warning with its message and expiry is queued.
            if (authResponse.PasswordWarning == null)
            {
                await _userActionLifeCycleLogic.RemoveRequestsAsync(typeof(PasswordExpirationAction)).ConfigureAwait(false);
            }
            else
            {
                await _userActionLifeCycleLogic.ConsumeAsync(new PasswordWarningConsumable(authResponse.PasswordWarning.Message,
                                                                                           authResponse.PasswordWarning.Expires))
                                             .ConfigureAwait(false);
            }

            // The next step after a new claims token is the entitlement update. The next-CA check
            // is allowed again.
            _tokenUpdateStatus = TokenUpdateStatus.UpdateEntitlement;
            _checkNextCaCertificate = true;
        }

        /// <summary>
        /// Initialization needs an API that is not yet initialized, a controller URL and a CA
        /// certificate. If any of these is missing, the pass skips initialization.
        /// </summary>
        private bool ShouldInitialize() =>
            !_controllerApi.IsInitialized && _controllerUrl != null && _certificateProvider.CaCertificate != null;

        private bool ShouldRefreshClaimsToken()
        {
            // Refreshing needs an initialized API and an identity provider, whatever the status
            // says.
            if (_controllerApi.IsInitialized == false || _identityProvider == null)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.RefreshClaimsToken;
        }

        private bool ShouldUpdateClaimsToken()
        {
            if (_controllerApi.IsInitialized == false || _identityProvider == null)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateClaimsToken;
        }

        private bool ShouldUpdateEntitlementToken()
        {
            // Entitlements are only fetched with a claims token that is currently Valid.
            if (_controllerApi.IsInitialized == false || _tokenProvider.ClaimsTokenValidity != TokenValidity.Valid)
            {
                return false;
            }

            return _tokenUpdateStatus == TokenUpdateStatus.UpdateEntitlement;
        }

        private bool TokenRenewalOngoingOrWaitingForMfa()
        {
            switch (_tokenUpdateStatus)
            {
                case TokenUpdateStatus.TokenRenewalOngoing:
                case TokenUpdateStatus.WaitingForMfa:
                    return true;

                default:
                    return false;
            }
        }

        private bool ShouldUpdateVpnCertificate()
        {
            if (!_controllerApi.IsInitialized)
            {
                return false;
            }

            // An existing VPN certificate is replaced only when CertificationForceUpdate is
            // VpnCert. For example, a present certificate with NoUpdate returns false, while a
            // missing one goes on to the token checks.
            if (_certificateProvider.VpnCertificate != null &&
                _certificateProvider.CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                return false;
            }

            // A claims token must exist and not be Expired, and no renewal or MFA may be in
            // progress.
            if (_tokenProvider.ClaimsToken == null ||
                _tokenProvider.ClaimsTokenValidity == TokenValidity.Expired)
            {
                return false;
            }

            return !TokenRenewalOngoingOrWaitingForMfa();
        }

        private bool ShouldCheckNextCaCertificate()
        {
            if (!_controllerApi.IsInitialized ||
                _tokenProvider.ClaimsToken == null)
            {
                return false;
            }

            return _checkNextCaCertificate;
        }

        /// <summary>
        /// Unlike the other checks, this one does not look at API initialization. A suspended site
        /// or an expired claims token skips it, and otherwise the frequency timer decides.
        /// </summary>
        private bool ShouldUpdateDeviceClaims(Time time)
        {
            if (_siteStatusProvider.Suspended)
            {
                return false;
            }

            if (_tokenProvider.ClaimsTokenValidity == TokenValidity.Expired)
            {
                return false;
            }

            return _updateDeviceClaimsRetryTimer.HasTimedOut(time);
        }

        public void ResetDeviceClaimUpdateTimer()
        {
            _updateDeviceClaimsRetryTimer.Reset();
        }

        private async Task InitiateTokenRenewalAsync()
        {
            // The status stays TokenRenewalOngoing, blocking VPN certificate updates, until the
            // consumable's callback sets UpdateClaimsToken.
            _tokenUpdateStatus = TokenUpdateStatus.TokenRenewalOngoing;
            await _userActionLifeCycleLogic.ConsumeAsync(new TokenRenewalConsumable(() =>
            {
                _tokenUpdateStatus = TokenUpdateStatus.UpdateClaimsToken;
            }));
        }
    }
}
