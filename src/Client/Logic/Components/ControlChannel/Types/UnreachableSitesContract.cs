using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class UnreachableSitesContract : IGatewayContract
{
    public IEnumerable<string> Sites { get; set; }
    public int Version { get; set; }
}
