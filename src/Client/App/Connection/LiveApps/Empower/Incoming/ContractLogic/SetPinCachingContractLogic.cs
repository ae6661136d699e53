using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetPinCachingContractLogic : IIncomingContractLogic<SetPinCachingContract>
    {
        public SetPinCachingContractLogic(SetPinCachingContract contract)
        {
        }
    }
}
