/*
 * An action listed by id with a message, flags for how the UI shows it, and a State.
 * OnStateUpdated signals changes, and ActivateAsync and DeactivateAsync switch the action on and
 * off. Action centers look these up by id.
 */
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public interface IUserAction : IAction
    {
        string Id { get; }
        string Message { get; }
        string? Source { get; set; }
        bool ShowFullscreen { get; set; }
        bool Dismissable { get; set; }
        bool NotSupported { get; }
        bool Processing { get; set; }
        bool ShowSuccessfulCheck { get; set; }
        ActionState State { get; }
        event System.Action? OnStateUpdated;
        Task ActivateAsync();
        Task DeactivateAsync();
    }
}
