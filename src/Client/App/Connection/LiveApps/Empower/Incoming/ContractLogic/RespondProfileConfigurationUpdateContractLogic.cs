using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondProfileConfigurationUpdateContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondProfileConfigurationUpdateContractLogic(RespondGenericContract contract)
        {
        }
    }
}
