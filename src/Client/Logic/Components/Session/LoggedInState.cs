using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Session
{
    public class LoggedInState : SessionLogicState
    {
        private readonly int _connectingStatusTimeout;

        public LoggedInState(SessionLogic logic, int connectingStatusTimeout) : base(logic)
        {
            _connectingStatusTimeout = connectingStatusTimeout;
        }

        public override Task ProcessAsync(Time currentTime)
        {
            throw new NotImplementedException();
        }

        protected override bool IsValidTransition(IInternalState newState)
        {
            throw new NotImplementedException();
        }
    }
}
