using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class AbortProfileSelectionContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public AbortProfileSelectionContractLogic(EmptyContract contract)
        {
        }
    }
}
