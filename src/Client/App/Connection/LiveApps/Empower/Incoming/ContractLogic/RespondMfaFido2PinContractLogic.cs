using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMfaFido2PinContractLogic : IIncomingContractLogic<RespondMfaContract>
    {
        public RespondMfaFido2PinContractLogic(RespondMfaContract contract)
        {
        }
    }
}
