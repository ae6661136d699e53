using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class GatewayConfigRelay
{
    public GatewayConfigRelay(List<GatewayContract> gateways)
    {
    }
}
