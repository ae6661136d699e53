using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class AppTriggeredContractLogic : IIncomingContractLogic<AppTriggeredContract>
    {
        public AppTriggeredContractLogic(AppTriggeredContract contract)
        {
        }
    }
}
