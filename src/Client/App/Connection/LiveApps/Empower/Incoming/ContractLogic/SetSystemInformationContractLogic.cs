using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetSystemInformationContractLogic : IIncomingContractLogic<SetSystemInformationContract>
    {
        public SetSystemInformationContractLogic(SetSystemInformationContract contract)
        {
        }
    }
}
