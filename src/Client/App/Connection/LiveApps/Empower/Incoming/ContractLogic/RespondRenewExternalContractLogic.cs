using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondRenewExternalContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondRenewExternalContractLogic(RespondGenericContract contract)
        {
        }
    }
}
