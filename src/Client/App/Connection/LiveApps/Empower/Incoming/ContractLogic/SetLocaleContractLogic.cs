using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetLocaleContractLogic : IIncomingContractLogic<SetLocaleContract>
    {
        public SetLocaleContractLogic(SetLocaleContract contract)
        {
        }
    }
}
