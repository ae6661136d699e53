using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RemoveLoginErrorContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RemoveLoginErrorContractLogic(RespondGenericContract contract)
        {
        }
    }
}
