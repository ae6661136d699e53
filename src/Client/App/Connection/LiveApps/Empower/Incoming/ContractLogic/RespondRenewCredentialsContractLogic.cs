using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondRenewCredentialsContractLogic : IIncomingContractLogic<RespondCredentialsContract>
    {
        public RespondRenewCredentialsContractLogic(RespondCredentialsContract contract)
        {
        }
    }
}
