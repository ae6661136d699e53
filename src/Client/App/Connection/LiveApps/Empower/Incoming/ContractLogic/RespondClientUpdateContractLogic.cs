using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondClientUpdateContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public RespondClientUpdateContractLogic(EmptyContract contract)
        {
        }
    }
}
