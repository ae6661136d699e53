using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

/// <summary>
/// The gateways of a site as a gateway relays them.
/// </summary>
public class GatewayConfigRelay
{
    public GatewayConfigRelay(List<GatewayContract> gateways)
    {
        Gateways = gateways;
    }

    public List<GatewayContract> Gateways { get; }
}
