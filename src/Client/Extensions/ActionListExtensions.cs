/*
 * Returns the first login action in the list, in list order, or null when the list holds none.
 */
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Extensions;

public static class ActionListExtensions
{
    public static ILoginAction? FindFirstLoginAction(this List<IAction> actions)
    {
        return actions.OfType<ILoginAction>().FirstOrDefault();
    }
}
