/*
 * The read side of the action center: pending consumer actions, a signal when they change, and
 * lookup by id.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IActionCenterConsumer
    {
        event Func<Task>? OnPendingConsumerActionsUpdatedAsync;
        List<IAction> GetPendingConsumerActions();
        IUserAction? GetUserActionFromId(string? id);
    }
}
