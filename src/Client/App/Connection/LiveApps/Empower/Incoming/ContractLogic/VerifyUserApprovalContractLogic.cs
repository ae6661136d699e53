using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class VerifyUserApprovalContractLogic : IIncomingContractLogic<VerifyUserApprovalContract>
    {
        public VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract)
        {
        }
    }
}
