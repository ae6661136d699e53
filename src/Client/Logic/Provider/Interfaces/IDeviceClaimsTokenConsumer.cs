/*
 * Exposes the current device claims token, which may be null, and an event that carries each new
 * one.
 */
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface IDeviceClaimsTokenConsumer
    {
        event Action<DeviceClaimsToken?> DeviceClaimsUpdated;
        DeviceClaimsToken? DeviceClaimsToken { get; }
    }
}
