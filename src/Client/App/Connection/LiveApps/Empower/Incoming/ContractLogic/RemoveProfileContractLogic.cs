using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RemoveProfileContractLogic : IIncomingContractLogic<SetProfileContract>
    {
        public RemoveProfileContractLogic(SetProfileContract contract)
        {
        }
    }
}
