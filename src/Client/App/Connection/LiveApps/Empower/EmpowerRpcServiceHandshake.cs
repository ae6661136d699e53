using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Utility.Version;

// ReSharper disable UnusedMember.Global - Used by UI via JSON RPC
namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// The calls a UI makes before ready: it learns which client it talks to.
    /// </summary>
    public abstract class EmpowerRpcServiceHandshake
    {
        protected EmpowerRpcServiceHandshake(StatusProvider statusProvider)
        {
            StatusProvider = statusProvider;
        }

        protected StatusProvider StatusProvider { get; }

        /// <summary>
        /// The UI tells its version and gets the client's version and type.
        /// </summary>
        public HandshakeContract handshake(string? uiVersion = null)
        {
            Log.Info($"Handshake from UI version '{uiVersion}'.");
            return new HandshakeContract
            {
                ClientVersion = ApplicationVersion.Current()?.Version,
                ClientType = StatusProvider.AppSettings.ClientType.ToString()
            };
        }
    }
}
// ReSharper restore UnusedMember.Global
