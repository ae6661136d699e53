using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondEnterPasswordContractLogic : IIncomingContractLogic<RespondCredentialsContract>
    {
        public RespondEnterPasswordContractLogic(RespondCredentialsContract contract)
        {
        }
    }
}
