using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetMimeUrlContractLogic : IIncomingContractLogic<UrlContract>
    {
        public SetMimeUrlContractLogic(UrlContract contract)
        {
        }
    }
}
