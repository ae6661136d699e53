using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondReconnectFallbackProfile : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondReconnectFallbackProfile(RespondGenericContract contract)
        {
        }
    }
}
