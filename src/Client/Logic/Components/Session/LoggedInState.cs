using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.Session
{
    /// <summary>
    /// Runs the connected parts on every pass and derives the status from the connected sites.
    /// With no site up, the session shows connecting for connectingStatusTimeout seconds after it
    /// began connecting (at login or resume), then none connected. A suspended session keeps its
    /// status.
    /// </summary>
    public class LoggedInState : SessionLogicState
    {
        private readonly int _connectingStatusTimeout;
        private Time? _connectingSince;

        public LoggedInState(SessionLogic logic, int connectingStatusTimeout) : base(logic)
        {
            _connectingStatusTimeout = connectingStatusTimeout;
            ConnectionStatus = ConnectionStatus.Connecting;
        }

        public override async Task ProcessAsync(Time currentTime)
        {
            await Logic.ProcessSubLogicAsync(currentTime);
            if (Logic.IsSuspended)
            {
                return;
            }

            if (ConnectionStatus != ConnectionStatus.Connecting)
            {
                _connectingSince = null;
            }
            else
            {
                _connectingSince ??= currentTime;
            }

            var status = Logic.GetConnectedSites() switch
            {
                SessionLogic.ConnectedSitesStatus.All => ConnectionStatus.Connected,
                SessionLogic.ConnectedSitesStatus.Partially => ConnectionStatus.PartiallyConnected,
                _ when _connectingSince != null && currentTime.Seconds - _connectingSince.Seconds < _connectingStatusTimeout
                    => ConnectionStatus.Connecting,
                _ => ConnectionStatus.NoneConnected
            };
            if (status == ConnectionStatus)
            {
                return;
            }

            ConnectionStatus = status;
            Logic.HandleConnectionStatusChanged();
        }

        /// <summary>
        /// Logging out is the only way on; the connected parts are torn down after disconnecting.
        /// </summary>
        protected override bool IsValidTransition(IInternalState newState) => newState is DisconnectingState;

        public override string ToString() => "logged in";
    }
}
