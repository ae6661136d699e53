/*
 * Starts installing the client update and turns the outcome into a Taken or a Refused response.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Starts installing the client update.
    /// </summary>
    public class RespondClientUpdateContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        public override async Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            // StartUpdatingAsync yields a tuple of a success flag and an error, which is
            // deconstructed into both.
            var (success, errorMessage) = await statusProvider.StartUpdatingAsync().ConfigureAwait(false);
            // errorMessage.Message is read only on failure; on success the error part is not
            // touched.
            return success ? ResponseContract.Taken() : ResponseContract.Refused(errorMessage.Message);
        }
    }
}
