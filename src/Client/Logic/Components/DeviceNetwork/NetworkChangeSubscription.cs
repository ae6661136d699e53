/*
 * Attaches a callback to the static NetworkChange.NetworkAddressChanged event and detaches it on
 * Dispose. The same delegate instance is kept, so removing it detaches exactly what was added. A
 * failed attach is logged, and Dispose then does nothing.
 */
using System.Net.NetworkInformation;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.DeviceNetwork;

public class NetworkChangeSubscription : INetworkChangeSubscription
{
    private readonly NetworkAddressChangedEventHandler _handler;
    private readonly bool _subscribed;

    public NetworkChangeSubscription(Action onChangeReset)
    {
        _handler = (_, __) => onChangeReset?.Invoke();

        try
        {
            NetworkChange.NetworkAddressChanged += _handler;
            _subscribed = true;
        }
        catch (NetworkInformationException e)
        {
            Log.Warn("Failed to add network address change listener: " + e.GetMessage());
        }
    }

    public void Dispose()
    {
        if (!_subscribed)
        {
            return;
        }

        try
        {
            NetworkChange.NetworkAddressChanged -= _handler;
        }
        catch (NetworkInformationException e)
        {
            Log.Warn("Failed to remove network address change listener: " + e.GetMessage());
        }
    }
}
