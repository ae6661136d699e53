using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers whether the UI must have the user approve; no setting or controller policy of this
    /// client asks for it, so the answer is false.
    /// </summary>
    public class VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract)
        : IncomingContractLogic<VerifyUserApprovalContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            Task.FromResult(ResponseContract.Taken(false));
    }
}
