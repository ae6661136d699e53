using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// Something the action center shows the user. The user's answer arrives through SubmitAsync,
    /// which reports UserInputReceived and hands the input to OnUserInputAsync; the center's
    /// removal ends it with Done.
    /// </summary>
    public abstract class Action : IAction
    {
        public event System.Action<ActionState>? OnStateChange;
        public event Func<Task>? OnUserInputAsync;
        public event Func<Task>? OnCancelAsync;

        public List<string> GroupIds { get; } = new();
        public ErrorMessage? ErrorMessage { get; set; }
        public ErrorMessage? LogoutErrorMessage { get; set; }

        public async Task SubmitAsync()
        {
            ChangeState(ActionState.UserInputReceived);
            await OnUserInputAsync.InvokeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Input is not awaited here: it comes in through SubmitAsync whenever the user gives it,
        /// so a request for new input is ready as soon as the action is listed.
        /// </summary>
        public Task WaitForUserInputAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The user cancels, or goes back from, the action; its owner hears it through
        /// OnCancelAsync.
        /// </summary>
        public async Task CancelAsync()
        {
            await OnCancelAsync.InvokeAsync().ConfigureAwait(false);
        }

        public Task FinishAsync()
        {
            ChangeState(ActionState.Done);
            return Task.CompletedTask;
        }

        protected void ChangeState(ActionState state)
        {
            OnStateChange?.Invoke(state);
        }
    }
}
