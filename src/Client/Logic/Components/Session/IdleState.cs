using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Session
{
    /// <summary>
    /// The state a session is made in. SessionLogic.CreateAsync leaves it for logging in at once,
    /// and no state leads back to it.
    /// </summary>
    public class IdleState : SessionLogicState
    {
        public IdleState(SessionLogic logic) : base(logic)
        {
            ConnectionStatus = ConnectionStatus.Idle;
        }

        public override Task ProcessAsync(Time currentTime)
        {
            // Nothing runs before the session logs in.
            return Task.CompletedTask;
        }

        protected override bool IsValidTransition(IInternalState newState) => newState is LoggingInState;

        public override string ToString() => "idle";
    }
}
