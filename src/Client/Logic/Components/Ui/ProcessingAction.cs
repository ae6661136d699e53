using System.Threading.Tasks;

namespace Shared.Client.Logic.Components.Ui
{
    /// <summary>
    /// An action which will not be removed upon submit.
    /// </summary>
    /// <remarks>
    /// This action is similar to <see cref="ProviderActions.AuthenticationLoginAction"/>.  
    /// </remarks>
    public abstract class ProcessingAction : Action, IProcessingAction
    {
        public event ProcessingDoneDelegate? OnProcessingDone;

        private bool _processing;

        /// <summary>
        /// Only used for <see cref="Action.SubmitAsync"/>. If submit is not synchronous this can simulate progress.
        /// </summary>
        /// <remarks>
        /// When false, will trigger the <see cref="OnProcessingDone"/> event.
        /// </remarks>
        public bool Processing
        {
            get => _processing;
            set
            {
                // Every assignment of false raises OnProcessingDone, even when the value was
                // already false. Setting it false twice raises the event twice.
                _processing = value;
                if (!_processing)
                {
                    OnProcessingDone?.Invoke();
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected ProcessingAction()
        {
            // Hooked here so that reaching Ok or Error ends processing without each subclass doing
            // it.
            OnStateChange += HandleStateChanged;
        }

        private void HandleStateChanged(ActionState state)
        {
            // Other states leave Processing unchanged.
            if (state is ActionState.Ok or ActionState.Error)
            {
                Processing = false;
            }
        }

        /// <summary>
        /// Submit the action.
        /// </summary>
        protected async Task SubmitWithProcessingAsync()
        {
            // Set before submitting, so an Ok or Error state reached during SubmitAsync clears it.
            // Setting it afterwards could leave it stuck at true.
            Processing = true;
            await SubmitAsync().ConfigureAwait(false);
        }
    }
}
