namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// An action the user answers in the UI, known by its id. A group id ties it to the other
    /// choices of a one-of remedy.
    /// </summary>
    public abstract class UserAction : ProcessingAction, IUserAction
    {
        protected UserAction(string id, string message, string? source, string? groupId = null)
        {
            Id = id;
            Message = message;
            Source = source;
            if (groupId != null)
            {
                GroupIds.Add(groupId);
            }

            OnStateChange += state =>
            {
                State = state;
                OnStateUpdated?.Invoke();
            };
        }

        public event System.Action? OnStateUpdated;

        public string Id { get; }
        public string Message { get; }
        public abstract string Type { get; }
        public bool ShowFullscreen { get; set; }
        public bool Prioritized { get; set; }
        public string? Source { get; set; }
        public bool Dismissable { get; set; }
        public bool NotSupported { get; protected init; }
        public bool ShowSuccessfulCheck { get; set; }
        public ActionState State { get; private set; }

        /// <summary>
        /// Deliberately nothing for an action that has no activation of its own.
        /// </summary>
        public virtual Task ActivateAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deliberately nothing for an action that has no deactivation of its own.
        /// </summary>
        public virtual Task DeactivateAsync()
        {
            return Task.CompletedTask;
        }
    }
}
