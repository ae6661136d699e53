/*
 * Tells the user that a shortcut from the given source is not supported. The prompt takes no
 * input. It is removed through RemoveRequestAsync when the user answers it and also when it is
 * deactivated.
 */
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.UserAction;

public class UnsupportedShortcutHandler : UserActionLifeCycleHandler
{
    public UnsupportedShortcutHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not UnsupportedShortcutConsumable unsupportedShortcutConsumable) return;

        var userAction = new UnsupportedShortcutAction(unsupportedShortcutConsumable.Source);
        // Deactivation removes the prompt as well, so it does not stay shown when the user never
        // answers.
        userAction.OnDeactivateAsync += async () =>
        {
            await Logic.RemoveRequestAsync(userAction).ConfigureAwait(false);
        };

        await RequestActionAsync(userAction, props).ConfigureAwait(false);
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is UnsupportedShortcutAction)
        {
            await Logic.RemoveRequestAsync(action).ConfigureAwait(false);
        }
    }
}
