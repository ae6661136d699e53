/*
 * Cancels the automatic sign-in of the session that WithSessionAsync hands to the lambda.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Stops the automatic sign-in of the session.
    /// </summary>
    public class CancelAutoLoginContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        /// <summary>
        /// The empty contract is not read, and the session's task is returned directly instead of
        /// being awaited inside the lambda.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithSessionAsync(statusProvider, session => session.CancelAutoLoginAsync());
    }
}
