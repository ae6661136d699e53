/*
 * Hands the browser's system report from the contract to the status provider in one call. It
 * answers taken unless that call throws.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Takes the browser's report of the user's system (web client).
    /// </summary>
    public class SetSystemInformationContractLogic(SetSystemInformationContract contract)
        : IncomingContractLogic<SetSystemInformationContract>(contract)
    {
        /// <summary>
        /// The version is read from the nested Browser object, so a missing Browser yields a null
        /// version. The ! marks only silence nullable warnings and change no value.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            TakenAsync(() => statusProvider.SetSystemInformation(Contract.Locale!, Contract.Os!, Contract.Browser?.Version!,
                Contract.DeviceId!, Contract.Browser!, Contract.Host!));
    }
}
