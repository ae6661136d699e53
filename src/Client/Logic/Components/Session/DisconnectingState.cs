using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Session
{
    public class DisconnectingState : SessionLogicState
    {
        public DisconnectingState(SessionLogic logic) : base(logic)
        {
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
