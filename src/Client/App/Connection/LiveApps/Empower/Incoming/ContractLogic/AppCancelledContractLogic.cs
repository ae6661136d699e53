using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Tells the session that the user cancelled the app with the id; its pending action is
    /// deactivated.
    /// </summary>
    public class AppCancelledContractLogic(AppCancelledContract contract)
        : IncomingContractLogic<AppCancelledContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithSessionAsync(statusProvider, session => session.AppCancelledAsync(Contract.Id));
    }
}
