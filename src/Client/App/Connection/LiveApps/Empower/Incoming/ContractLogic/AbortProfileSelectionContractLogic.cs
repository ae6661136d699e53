/*
 * Handles the UI's request to abort profile selection; the empty contract carries no data, so the
 * status provider's AbortProfileSelection method is handed to the base class's TakenAsync helper.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Stops the profile selection that is running, if any.
    /// </summary>
    public class AbortProfileSelectionContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        /// <summary>
        /// The method group is passed without being called here; running it is left to TakenAsync.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            TakenAsync(statusProvider.AbortProfileSelection);
    }
}
