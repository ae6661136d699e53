using System.Collections.Concurrent;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction;

/// <summary>
/// A gateway's OTP remedy: the controller sets up the OTP of the remedy's provider, the prompt
/// shows, and the answer earns a claims token with the remedy's claim. Each prompt keeps the seed
/// it was shown with; the check runs as the prompt's task. A wrong answer asks again with the
/// error, a spent RADIUS challenge is set up anew, and a right one shows the check mark. MFA
/// renewal shares all of this with its own seed and check.
/// </summary>
public class OtpRemedyHandler : UserActionLifeCycleHandler
{
    /// <summary>
    /// This handler's prompts, each with its seed (null until the controller gave one).
    /// </summary>
    private readonly ConcurrentDictionary<OtpAction, IOtpSeed?> _seeds = new();

    public OtpRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not RemedyOtp remedy) return;

        var otpAction = new OtpAction(remedy.ActionIdentifier, remedy.Message, remedy.RemedyProperties, remedy.GroupId);
        await RequestActionAsync(otpAction, props).ConfigureAwait(false);
    }

    /// <summary>
    /// A seed the controller would not give leaves the prompt up with the error; answering it
    /// tries again.
    /// </summary>
    protected override async Task InitiateActionAsync(IUserAction action)
    {
        if (!await InitializeOtpSeedAsync(action as OtpAction).ConfigureAwait(false))
        {
            action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
            await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Shows the prompt once its seed is there.
    /// </summary>
    protected async Task<bool> InitializeOtpSeedAsync(OtpAction? action)
    {
        if (action is null)
        {
            return false;
        }

        _seeds[action] = null;
        if (!InitializeOtpSeed(action.RemedyProperties.ProviderId, out var seed))
        {
            return false;
        }

        _seeds[action] = seed;
        await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
        return true;
    }

    protected virtual bool InitializeOtpSeed(Guid providerId, out IOtpSeed otpSeed)
    {
        return Logic.InitializeOtpSeed(providerId, out otpSeed);
    }

    protected virtual Task ValidateOtpAsync(OtpRequestInformation otpInfo, OtpAction otpAction, Func<bool> isCanceled)
    {
        return Logic.ValidateOtpAsync(otpInfo, isCanceled);
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is not OtpAction otpAction || !_seeds.TryGetValue(otpAction, out var seed) || !Logic.IsShown(otpAction)) return;

        if (seed is null)
        {
            await InitiateActionAsync(otpAction).ConfigureAwait(false);
            return;
        }

        otpAction.StartTask(isStopped => CheckAsync(otpAction, () => isStopped() || !Logic.IsShown(otpAction)));
    }

    /// <summary>
    /// The prompt's seed goes with it once it has left the action center.
    /// </summary>
    public void Forget(OtpAction action)
    {
        _seeds.TryRemove(action, out _);
    }

    private async Task CheckAsync(OtpAction action, Func<bool> isCanceled)
    {
        var seed = _seeds.GetValueOrDefault(action);
        var otp = action.Otp;
        action.Otp = null;
        try
        {
            if (seed is FIDO2Otp fido2)
            {
                otp = await Logic.AuthenticateFido2Async(fido2, otp).ConfigureAwait(false);
            }
            else if (seed is not PushOtp && string.IsNullOrEmpty(otp))
            {
                throw new ErrorMessageException(DisplayMessages.InvalidOtp);
            }

            await ValidateOtpAsync(new OtpRequestInformation(action.RemedyProperties, seed, otp), action, isCanceled).ConfigureAwait(false);
            action.ErrorMessage = null;
        }
        catch (RadiusReinitializeException e)
        {
            // The challenge's state is spent: a new challenge replaces it.
            action.ErrorMessage = new ErrorMessage(e.ExtraMessage ?? DisplayMessages.RadiusReEnter);
            if (!isCanceled() && InitializeOtpSeed(action.RemedyProperties.ProviderId, out var newSeed))
            {
                _seeds[action] = newSeed;
            }
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
        }
        catch (Exception e)
        {
            Log.Error($"The OTP of '{action.Id}' could not be checked: {e}");
            action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
        }

        if (isCanceled())
        {
            return;
        }

        if (action.ErrorMessage != null)
        {
            await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
            return;
        }

        Forget(action);
        await ShowSuccessfulFeedbackAsync(action).ConfigureAwait(false);
    }
}
