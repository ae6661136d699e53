/*
 * Removes a stored profile matched by id, and refuses when no profile matches or when the setup
 * logic rejects the removal.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Removes the stored profile with the id.
    /// </summary>
    public class RemoveProfileContractLogic(SetProfileContract contract)
        : IncomingContractLogic<SetProfileContract>(contract)
    {
        public override async Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            // When Profiles is null, ?. yields null, just as when no profile matches; otherwise
            // FirstOrDefault takes the first profile whose ExtractedId equals the requested id.
            var profile = statusProvider.Profiles?.FirstOrDefault(p => p.ExtractedId == Contract.Profile);
            if (profile == null)
            {
                return ResponseContract.Refused($"No profile '{Contract.Profile}'.");
            }
            try
            {
                // Only ErrorMessageException becomes a refusal, and any other exception leaves the
                // method; ConfigureAwait(false) lets the rest run without returning to the
                // captured context.
                await statusProvider.SetupLogic.RemoveProfileAsync(profile).ConfigureAwait(false);
            }
            catch (ErrorMessageException e)
            {
                // The profile's collective controls the profiles.
                return ResponseContract.Refused(e.Message);
            }
            // Reached only when the removal did not throw.
            return ResponseContract.Taken();
        }
    }
}
