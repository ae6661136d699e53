using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui
{
    public abstract class Action : IAction
    {
        public event System.Action<ActionState>? OnStateChange;
        public ErrorMessage? ErrorMessage { get; set; }
        public ErrorMessage? LogoutErrorMessage { get; set; }

        public Task SubmitAsync()
        {
            throw new NotImplementedException();
        }

        public List<string> GroupIds { get; }
        public event Func<Task>? OnUserInputAsync;
        public event Func<Task>? OnCancelAsync;

        public Task WaitForUserInputAsync()
        {
            throw new NotImplementedException();
        }

        public Task FinishAsync()
        {
            throw new NotImplementedException();
        }
    }
}
