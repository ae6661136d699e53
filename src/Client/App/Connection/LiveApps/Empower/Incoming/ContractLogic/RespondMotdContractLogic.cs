using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMotdContractLogic : IIncomingContractLogic<MessageOfTheDayContract>
    {
        public RespondMotdContractLogic(MessageOfTheDayContract contract)
        {
        }
    }
}
