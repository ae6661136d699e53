using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class UserAction : ProcessingAction, IUserAction
    {
        protected UserAction(string id, string message, string? source, string? groupId = null)
        {
            Id = id;
            Message = message;
            Source = source;
        }

        public string Id { get; }
        public string Message { get; }
        public abstract string Type { get; }
        public bool ShowFullscreen { get; set; }
        public bool Prioritized { get; set; }
        public string? Source { get; set; }
        public bool Dismissable { get; set; }
        public bool NotSupported { get; }
        public bool Processing { get; set; }
        public bool ShowSuccessfulCheck { get; set; }
        public ActionState State { get; }
        public event System.Action? OnStateUpdated;

        public Task ActivateAsync()
        {
            throw new NotImplementedException();
        }

        public Task DeactivateAsync()
        {
            throw new NotImplementedException();
        }

        public List<string> GroupIds { get; }
        public ErrorMessage? ErrorMessage { get; set; }
        public event Func<Task>? OnUserInputAsync;
        public event Func<Task>? OnCancelAsync;

        public Task SubmitAsync()
        {
            throw new NotImplementedException();
        }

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
