/*
 * Turns a remedy that asks to show a message into a DisplayMessageAction request, built from the
 * remedy's action identifier, message and group id, and retires that action once it is processed.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.UserAction;

public class DisplayMessageRemedyHandler : UserActionLifeCycleHandler
{
    public DisplayMessageRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
    { }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is RemedyDisplayMessage remedy)
        {
            var displayMessageAction = new DisplayMessageAction(remedy.ActionIdentifier, remedy.Message, remedy.GroupId);
            await RequestActionAsync(displayMessageAction, props).ConfigureAwait(false);
        }
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is DisplayMessageAction)
        {
            // Processing only removes the request; a displayed message has no result to act on.
            await Logic.RemoveRequestAsync(action);
        }
    }
}
