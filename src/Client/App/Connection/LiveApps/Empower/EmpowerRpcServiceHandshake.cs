using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    public abstract class EmpowerRpcServiceHandshake
    {
        protected EmpowerRpcServiceHandshake(StatusProvider statusProvider)
        {
            StatusProvider = statusProvider;
        }

        protected StatusProvider StatusProvider { get; }
    }
}
