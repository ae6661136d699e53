using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMfaPushContractLogic : IIncomingContractLogic<UserActionContract>
    {
        public RespondMfaPushContractLogic(UserActionContract contract)
        {
        }
    }
}
