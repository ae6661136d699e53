using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Checks a profile link without adding its profile; refused with the reason when it is no
    /// valid link.
    /// </summary>
    public class ValidateUrlContractLogic(UrlContract contract) : IncomingContractLogic<UrlContract>(contract)
    {
        public override async Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            var errorMessage = await statusProvider.SetupLogic.ValidateUrlAsync(Contract.Url ?? "").ConfigureAwait(false);
            return errorMessage == null ? ResponseContract.Taken() : ResponseContract.Refused(errorMessage.Message);
        }
    }
}
