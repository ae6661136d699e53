/*
 * The session state while logging out: it reports Disconnecting, hands each pass to
 * SessionLogic.ProcessDisconnectingAsync, and accepts only LoggingInState as its next state, so a
 * disconnect leads straight back into logging in.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Session
{
    /// <summary>
    /// One pass logs out, cleans up and starts the next login.
    /// </summary>
    public class DisconnectingState : SessionLogicState
    {
        public DisconnectingState(SessionLogic logic) : base(logic)
        {
            ConnectionStatus = ConnectionStatus.Disconnecting;
        }

        public override async Task ProcessAsync(Time currentTime)
        {
            await Logic.ProcessDisconnectingAsync();
        }

        protected override bool IsValidTransition(IInternalState newState) => newState is LoggingInState;

        public override string ToString() => "disconnecting";
    }
}
