/*
 * Runs the MFA renewal prompt: a RenewalMfaConsumable either completes at once by re-validating a
 * cached one-time code against the stored seed, or raises a fullscreen, prioritized OTP action.
 * Validation goes through the on-boarding OTP calls of the logic object and reports success to the
 * consumable's done callback. Errors map to the callback for new credentials, or to collective
 * failover plus a user-facing error. The callbacks are stored per renewal in fields, so
 * ConsumeAsync must run before the action is initiated and validated.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.UserAction;

public class MfaRenewalHandler : OtpRemedyHandler
{
    /// <summary>
    /// Seed produced by InitializeOtpSeed; both the cached and the prompted validation use it.
    /// </summary>
    private IOtpSeed _renewalOtpSeed;
    private Func<PostAuthenticationResponse, Task> _renewalDoneAsync;
    private Action _needNewCredentials;
    private Action _logoutOnInitializeFailed;
    private Func<Task> _triggerCollectiveFailoverAsync;
    private string? _cachedOtp;
    public MfaRenewalHandler(UserActionLifeCycleLogic logic) : base(logic)
    { }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is RenewalMfaConsumable renewal)
        {
            _renewalDoneAsync = renewal.DoneAsync;
            // Reuse needs both a code and a seed from an earlier renewal, and is skipped for push
            // seeds.
            if (_cachedOtp is not null && _renewalOtpSeed is not null && _renewalOtpSeed is not PushOtp)
            {
                Log.Info($"Reusing cached OTP.");
                if (await TryValidateCachedOtpAsync())
                {
                    // After a successful reuse the seed and code are cleared, so the following
                    // renewal prompts again.
                    CleanUp();
                    return;
                }
            }

            // Stored only when a prompt is needed; the reuse path never calls them.
            _needNewCredentials = renewal.NeedNewCredentials;
            _logoutOnInitializeFailed = renewal.LogoutOnInitializeFailed;
            _triggerCollectiveFailoverAsync = renewal.TriggerCollectiveFailoverAsync;

            var renewalOtpAction = new OtpAction("mfa-renewal", renewal.Message, new RemedyProperties())
            {
                ShowFullscreen = true,
                Prioritized = true
            };

            await RequestActionAsync(renewalOtpAction, props).ConfigureAwait(false);
        }
    }

    protected override async Task InitiateActionAsync(IUserAction action)
    {
        if (!await InitializeOtpSeedAsync(action as OtpAction))
        {
            // A failed seed setup invokes the logout callback stored by ConsumeAsync.
            _logoutOnInitializeFailed();
        }
    }

    protected override bool InitializeOtpSeed(Guid providerId, out IOtpSeed otpSeed)
    {
        // The provider id is ignored; renewal always uses the on-boarding seed.
        var success = Logic.InitializeOnBoardingOtpSeed(out otpSeed);
        _renewalOtpSeed = otpSeed;

        return success;
    }

    private async Task<bool> TryValidateCachedOtpAsync()
    {
        try
        {
            // The cancellation check always returns false here, and any exception, whatever its
            // type, counts as a rejected code.
            var response = await Logic.ValidateOnBoardingOtpAsync(_renewalOtpSeed, _cachedOtp, () => false);
            await _renewalDoneAsync(response).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex)
        {
            Log.Info($"Cached OTP was not accepted. Prompting the user again. Reason: {ex.Message}");
            return false;
        }
    }

    protected override async Task ValidateOtpAsync(OtpRequestInformation otpInfo, OtpAction otpAction, Func<bool> isCanceled)
    {
        try
        {
            // Stored before validation. A rejected code is dropped; on success and on the other
            // exception paths this code stays cached for the next renewal.
            _cachedOtp = otpInfo.Otp;
            var response = await Logic.ValidateOnBoardingOtpAsync(_renewalOtpSeed, otpInfo.Otp, isCanceled);
            // On cancellation the done callback is skipped, and the entered code stays cached.
            if (isCanceled())
            {
                return;
            }

            await _renewalDoneAsync(response).ConfigureAwait(false);
        }
        catch (OnBoardingLoginException e)
        {
            _cachedOtp = null;
            // A cancelled prompt gets no credential request, and its action is not removed here.
            if (!isCanceled())
            {
                _needNewCredentials();
                await RemoveCancelledActionAsync(otpAction).ConfigureAwait(false);
            }

            return;
        }
        catch (System.IO.IOException e)
        {
            Log.Error($"Connection to controller during on-boarding OTP authentication has failed. Reason: {e.Message}");
            // Each transport or parsing failure below triggers the failover callback, then
            // rethrows as ErrorMessageException with a user message: the IO text, a generic
            // internal error, or the administrator hint with or without the exception text.
            await _triggerCollectiveFailoverAsync().ConfigureAwait(false);
            throw new ErrorMessageException(e.Message);
        }
        catch (HttpException)
        {
            await _triggerCollectiveFailoverAsync().ConfigureAwait(false);
            throw new ErrorMessageException(DisplayMessages.InternalError);
        }
        catch (ArgumentException e)
        {
            await _triggerCollectiveFailoverAsync().ConfigureAwait(false);
            throw new ErrorMessageException($"{DisplayMessages.PleaseContactYourAdministrator} ({e.Message})");
        }
        catch (FormatException e)
        {
            Log.Error($"JSON parsing error. {e}");
            await _triggerCollectiveFailoverAsync().ConfigureAwait(false);
            throw new ErrorMessageException(DisplayMessages.PleaseContactYourAdministrator);
        }

        // Reached only after a successful validation that was not cancelled. The code and its seed
        // stay, so the next renewal tries them before prompting.
        _renewalDoneAsync = null;
        _needNewCredentials = null;
    }

    /// <summary>
    /// Leaves the logout and failover callbacks in place; the next prompted renewal overwrites
    /// them.
    /// </summary>
    private void CleanUp()
    {
        _renewalOtpSeed = null;
        _renewalDoneAsync = null;
        _needNewCredentials = null;
        _cachedOtp = null;
    }
}
