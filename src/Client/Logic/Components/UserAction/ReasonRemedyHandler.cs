/*
 * Asks the user for a free-text reason to meet a remedy, and records it as a device claim under
 * the remedy's claim suffix. A null or empty answer shows the prompt again with no error message.
 * A non-empty answer is passed to the claims handler and then confirmed with the success check.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.UserAction;

public class ReasonRemedyHandler : UserActionLifeCycleHandler
{
    private readonly IDeviceClaimsHandler _claimsHandler;

    public ReasonRemedyHandler(UserActionLifeCycleLogic logic, IDeviceClaimsHandler claimsHandler)
        : base(logic)
    {
        _claimsHandler = claimsHandler;
    }
    
    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not RemedyReason remedyReasonAction) return;
        
        var remedyProps = remedyReasonAction.RemedyProperties;
        var reasonAction = new ReasonAction(
            remedyReasonAction.ActionIdentifier,
            remedyProps.ClaimSuffix,
            remedyReasonAction.Message,
            remedyProps.DisplayName,
            remedyReasonAction.GroupId
        );

        await RequestActionAsync(reasonAction, props).ConfigureAwait(false);
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is not ReasonAction reasonAction) return;
        if (string.IsNullOrEmpty(reasonAction.Reason))
        {
            await Logic.RequestNewInputAsync(reasonAction).ConfigureAwait(false);
            return;
        }

        // The claim is added before the feedback, so it already exists while the check mark shows.
        _claimsHandler.AddReasonClaim(reasonAction.ClaimsSuffix, reasonAction.Reason);
        await ShowSuccessfulFeedbackAsync(action).ConfigureAwait(false);
    }
}
