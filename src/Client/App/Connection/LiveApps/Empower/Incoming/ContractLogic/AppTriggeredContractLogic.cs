/*
 * Tells the session, through WithSessionAsync, that the UI started the app with the contract's id.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Tells the session that the user started the app with the id.
    /// </summary>
    public class AppTriggeredContractLogic(AppTriggeredContract contract)
        : IncomingContractLogic<AppTriggeredContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithSessionAsync(statusProvider, session =>
            {
                // AppTriggered is called without awaiting anything, so the lambda returns
                // Task.CompletedTask to fit the Task-returning delegate that the helper takes.
                session.AppTriggered(Contract.Id);
                return Task.CompletedTask;
            });
    }
}
