using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetAutoStartContractLogic : IIncomingContractLogic<SetAutoStartContract>
    {
        public SetAutoStartContractLogic(SetAutoStartContract contract)
        {
        }
    }
}
