/*
 * Satisfies IDeviceNetworkLogic without doing anything: its events are never raised, and the
 * interface's empty defaults supply every method except Dispose.
 */
using System.Threading.Tasks;

namespace Shared.Client.Logic.Components.DeviceNetwork;

public class NullDeviceNetworkLogic : IDeviceNetworkLogic
{
    public event Func<Task>? OnSuspendAsync;
    public event Resume? OnResume;
    public event IpAddressChange? OnIpAddressChange;

    public void Dispose()
    {
    }
}
