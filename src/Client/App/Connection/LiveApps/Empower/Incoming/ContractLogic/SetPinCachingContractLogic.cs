using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Sets whether the card PIN is kept; it is stored in the settings, and turning it off drops a
    /// kept PIN.
    /// </summary>
    public class SetPinCachingContractLogic(SetPinCachingContract contract)
        : IncomingContractLogic<SetPinCachingContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            TakenAsync(() => statusProvider.SetPinCaching(Contract.PinCaching));
    }
}
