using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class ActivateActionContractLogic : IIncomingContractLogic<UserActionContract>
    {
        public ActivateActionContractLogic(UserActionContract contract)
        {
        }
    }
}
