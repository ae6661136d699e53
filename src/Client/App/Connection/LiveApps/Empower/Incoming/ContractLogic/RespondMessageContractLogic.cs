using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMessageContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondMessageContractLogic(RespondGenericContract contract)
        {
        }
    }
}
