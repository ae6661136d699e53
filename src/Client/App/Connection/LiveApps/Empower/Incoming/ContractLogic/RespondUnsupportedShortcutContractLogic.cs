using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondUnsupportedShortcutContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondUnsupportedShortcutContractLogic(RespondGenericContract contract)
        {
        }
    }
}
