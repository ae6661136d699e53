using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondCancelReconnectFallbackProfile : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondCancelReconnectFallbackProfile(RespondGenericContract contract)
        {
        }
    }
}
