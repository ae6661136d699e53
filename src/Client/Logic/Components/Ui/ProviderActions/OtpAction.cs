using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    /// <summary>
    /// Asks for a second factor. The check of an answer can take long (a push waits for the user's
    /// phone), so it runs as the action's task, apart from the logic's pass; a new answer or the
    /// action's end stops the one before.
    /// </summary>
    public class OtpAction : UserAction
    {
        private CancellationTokenSource _stop = new();
        private Task _task = Task.CompletedTask;

        public OtpAction(string id, string message, RemedyProperties remedyProperties, string? groupId = null)
            : base(id, message, null, groupId)
        {
            RemedyProperties = remedyProperties;
        }

        public RemedyProperties RemedyProperties { get; }

        /// <summary>
        /// The code the user typed, or the PIN of the FIDO2 authenticator; null to start a push or
        /// FIDO2 check.
        /// </summary>
        public string? Otp { get; set; }

        /// <summary>
        /// Runs the check; it is told through its argument whether it has been stopped since.
        /// </summary>
        public void StartTask(Func<Func<bool>, Task> check)
        {
            var stop = new CancellationTokenSource();
            Interlocked.Exchange(ref _stop, stop).Cancel();
            _task = Task.Run(() => check(() => stop.IsCancellationRequested));
        }

        /// <summary>
        /// Stops the running check and waits until it has returned.
        /// </summary>
        public async Task StopTaskAsync()
        {
            _stop.Cancel();
            await _task.ConfigureAwait(false);
        }

        public override string Type => "otp";
    }
}
