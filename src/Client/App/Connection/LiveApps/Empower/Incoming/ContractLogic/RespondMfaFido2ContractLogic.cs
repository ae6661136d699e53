using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMfaFido2ContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondMfaFido2ContractLogic(RespondGenericContract contract)
        {
        }
    }
}
