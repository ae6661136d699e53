/*
 * Switches to a profile only after checking that its id matches the ExtractedId of one of the
 * status provider's profiles. An unknown id is refused.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Switches to the stored profile with the id.
    /// </summary>
    public class SetProfileContractLogic(SetProfileContract contract)
        : IncomingContractLogic<SetProfileContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            // Comparing with true also refuses when Profiles is null, because the null result of
            // ?. is not true.
            if (statusProvider.Profiles?.Any(profile => profile.ExtractedId == Contract.Profile) != true)
            {
                return Task.FromResult(ResponseContract.Refused($"No profile '{Contract.Profile}'."));
            }
            return TakenAsync(() => statusProvider.SwitchProfile(Contract.Profile!));
        }
    }
}
