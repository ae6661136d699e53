/*
 * Creates a gateway's control channel client. ControlChannelFactory throws an IOException while
 * the tunnel is down, and its CleanUp clears the gateway's apps.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;

public interface IControlChannelFactory
{
    IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic);
    void CleanUp();
}
