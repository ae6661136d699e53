using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class CancelLoginContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public CancelLoginContractLogic(EmptyContract contract)
        {
        }
    }
}
