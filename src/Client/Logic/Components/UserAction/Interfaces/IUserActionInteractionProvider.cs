using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Interfaces;

/// <summary>
/// Lets a component outside the remedy handlers put a user action up and take it down again.
/// </summary>
public interface IUserActionInteractionProvider
{
    Task RequestNewInputAsync(IUserAction action, bool inProgress = false);
    Task RemoveRequestAsync(IUserAction action);
}
