/*
 * Shows a password-expiry warning built from the consumable's message and expiry time, and removes
 * it once the user responds. Nothing is validated or stored.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction;

public class PasswordWarningRemedyHandler : UserActionLifeCycleHandler
{
    public PasswordWarningRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not PasswordWarningConsumable passwordWarningAction) return;

        var userAction = new PasswordExpirationAction(passwordWarningAction.Message, passwordWarningAction.Expires);
        await RequestActionAsync(userAction, props).ConfigureAwait(false);
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        // Any answer simply removes the warning, with no success check and no further input.
        if (action is PasswordExpirationAction)
        {
            await Logic.RemoveRequestAsync(action).ConfigureAwait(false);
        }
    }
}
