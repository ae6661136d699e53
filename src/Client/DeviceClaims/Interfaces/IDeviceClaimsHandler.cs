/*
 * Declares a handler that exposes a device claims token, which may be null, and starts an update
 * from on-demand claims and script checksums. The update is given a function that turns script
 * names into files. The handler can also add reason claims by suffix and be cleaned up.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;

namespace Shared.Client.DeviceClaims.Interfaces;

public interface IDeviceClaimsHandler
{
    DeviceClaimsToken? DeviceClaimsToken { get; }
    Task StartDeviceClaimsUpdateAsync(List<OnDemandClaimContract> onDemandClaims, List<DeviceScriptChecksumContract> deviceScriptChecksums, Func<IEnumerable<string>, List<DeviceScriptFileContract>> downloadFunction);
    void AddReasonClaim(string claimSuffix, string reason);
    void CleanUp();
}
