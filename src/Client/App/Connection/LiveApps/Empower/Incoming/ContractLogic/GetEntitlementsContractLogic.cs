using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class GetEntitlementsContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public GetEntitlementsContractLogic(EmptyContract contract)
        {
        }
    }
}
