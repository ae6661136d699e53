using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetProfileContractLogic : IIncomingContractLogic<SetProfileContract>
    {
        public SetProfileContractLogic(SetProfileContract contract)
        {
        }
    }
}
