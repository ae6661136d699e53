using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Session
{
    /// <summary>
    /// The login logic runs until the login is done. Not being logged in counts as disconnected, so
    /// suspend and idle sign-out leave the session alone.
    /// </summary>
    public class LoggingInState : SessionLogicState
    {
        public LoggingInState(SessionLogic logic) : base(logic)
        {
            ConnectionStatus = ConnectionStatus.Disconnected;
        }

        public override async Task ProcessAsync(Time currentTime)
        {
            await Logic.ProcessLoggingInAsync(currentTime);
        }

        /// <summary>
        /// Only a finished login leaves; a logout while logging in is handed to the login logic
        /// instead, since the connected parts that disconnecting tears down don't exist yet.
        /// </summary>
        protected override bool IsValidTransition(IInternalState newState) => newState is LoggedInState;

        public override string ToString() => "logging in";
    }
}
