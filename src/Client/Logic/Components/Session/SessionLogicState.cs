/*
 * The base of the session states, holding the ConnectionStatus that a state reports while it is
 * current.
 */
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Session
{
    public abstract class SessionLogicState : InternalState<SessionLogic>
    {
        protected SessionLogicState(SessionLogic logic) : base(logic)
        {
        }

        public ConnectionStatus ConnectionStatus { get; set; }
    }
}
