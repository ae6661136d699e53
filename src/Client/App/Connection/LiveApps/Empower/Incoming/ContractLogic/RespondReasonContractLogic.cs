using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondReasonContractLogic : IIncomingContractLogic<RespondReasonContract>
    {
        public RespondReasonContractLogic(RespondReasonContract contract)
        {
        }
    }
}
