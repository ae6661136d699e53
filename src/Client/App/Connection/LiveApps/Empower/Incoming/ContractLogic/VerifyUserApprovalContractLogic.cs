using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers whether the UI must have the user approve, as the administrator's UserApprovalMode
    /// in the settings says.
    /// </summary>
    public class VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract)
        : IncomingContractLogic<VerifyUserApprovalContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            Task.FromResult(ResponseContract.Taken(statusProvider.UserApprovalMode));
    }
}
