using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Session
{
    public class LoggedInState : SessionLogicState
    {
        public LoggedInState(SessionLogic logic, int connectingStatusTimeout) : base(logic)
        {
            throw new NotImplementedException();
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
