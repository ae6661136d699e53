using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondEnterPasswordExternalContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondEnterPasswordExternalContractLogic(RespondGenericContract contract)
        {
        }
    }
}
