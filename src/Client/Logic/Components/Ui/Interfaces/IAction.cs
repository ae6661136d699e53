/*
 * The contract every action center entry meets. Action implements it: input comes through
 * SubmitAsync and cancellation through CancelAsync, and each raises its matching event.
 */
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public interface IAction
    {
        List<string> GroupIds { get; }
        ErrorMessage? ErrorMessage { get; set; }
        event Func<Task>? OnUserInputAsync;
        event Func<Task>? OnCancelAsync;
        Task SubmitAsync();
        Task CancelAsync();
        Task WaitForUserInputAsync();
        Task FinishAsync();
    }
}
