/*
 * Adds a profile from the link in the contract and, if asked, marks the client to sign in by
 * itself. A failed add is refused with the setup logic's message.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Adds the profile of a profile link; with autoLogin its session signs in by itself.
    /// </summary>
    public class SetMimeUrlContractLogic(UrlContract contract) : IncomingContractLogic<UrlContract>(contract)
    {
        public override async Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            // A null Url is passed on as an empty string.
            var errorMessage = await statusProvider.SetupLogic.AddProfileFromUrlAsync(Contract.Url ?? "").ConfigureAwait(false);
            if (errorMessage != null)
            {
                return ResponseContract.Refused(errorMessage.Message);
            }
            // The flag is set only after a successful add. A false AutoLogin leaves an earlier
            // true in place, since nothing here clears it.
            if (Contract.AutoLogin)
            {
                statusProvider.ShouldAutoLogin = true;
            }
            return ResponseContract.Taken();
        }
    }
}
