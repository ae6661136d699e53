using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondUserActionBackLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondUserActionBackLogic(RespondGenericContract contract)
        {
        }
    }
}
