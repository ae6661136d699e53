using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class CancelAutoLoginContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public CancelAutoLoginContractLogic(EmptyContract contract)
        {
        }
    }
}
