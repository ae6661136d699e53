using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMfaContractLogic : IIncomingContractLogic<RespondMfaContract>
    {
        public RespondMfaContractLogic(RespondMfaContract contract)
        {
        }
    }
}
