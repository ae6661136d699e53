using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;

namespace Shared.Client.DeviceClaims;

public class DeviceClaimsHandler : IDeviceClaimsHandler, IDeviceClaimsTokenConsumer
{
    public event Action? DeviceClaimsNeedUpdate;
    public DeviceClaimsToken? DeviceClaimsToken { get; }

    public Task StartDeviceClaimsUpdateAsync(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction)
    {
        throw new NotImplementedException();
    }

    public void AddReasonClaim(string claimSuffix, string reason)
    {
        throw new NotImplementedException();
    }

    public void CleanUp()
    {
        throw new NotImplementedException();
    }

    public event Action<DeviceClaimsToken?> DeviceClaimsUpdated;
}
