using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class GatewayConfigRelayContract
{
    public List<GatewayContract> Gateways { get; set; }
}
