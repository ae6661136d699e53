using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class DeactivateActionContractLogic : IIncomingContractLogic<UserActionContract>
    {
        public DeactivateActionContractLogic(UserActionContract contract)
        {
        }
    }
}
