/*
 * Answers with the session's entitlements as the payload of a Taken response, read from the
 * session details handler.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers with the session's entitlements, by site name.
    /// </summary>
    public class GetEntitlementsContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        /// <summary>
        /// The lookup runs synchronously when the method is called, so its result is wrapped with
        /// Task.FromResult rather than awaited.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            Task.FromResult(ResponseContract.Taken(statusProvider.SessionDetailsHandler.GetEntitlementsContracts()));
    }
}
