using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Sets whether SAML sign-in starts by itself; it is stored in the settings.
    /// </summary>
    public class SetAutoSamlContractLogic(SetAutoSamlContract contract)
        : IncomingContractLogic<SetAutoSamlContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            TakenAsync(() => statusProvider.SetAutoSaml(Contract.AutoSaml));
    }
}
