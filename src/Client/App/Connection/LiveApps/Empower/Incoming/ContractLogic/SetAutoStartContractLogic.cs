using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Sets whether the client starts with the system; it is stored in the settings.
    /// </summary>
    public class SetAutoStartContractLogic(SetAutoStartContract contract)
        : IncomingContractLogic<SetAutoStartContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            TakenAsync(() => statusProvider.SetAutoStart(Contract.AutoStart));
    }
}
