using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetAutoSamlContractLogic : IIncomingContractLogic<SetAutoSamlContract>
    {
        public SetAutoSamlContractLogic(SetAutoSamlContract contract)
        {
        }
    }
}
