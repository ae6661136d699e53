using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class AppCancelledContractLogic : IIncomingContractLogic<AppCancelledContract>
    {
        public AppCancelledContractLogic(AppCancelledContract contract)
        {
        }
    }
}
