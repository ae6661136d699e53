using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class ValidateUrlContractLogic : IIncomingContractLogic<UrlContract>
    {
        public ValidateUrlContractLogic(UrlContract contract)
        {
        }
    }
}
