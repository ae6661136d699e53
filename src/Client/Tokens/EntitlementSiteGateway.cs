namespace Shared.Client.Tokens;

public class EntitlementSiteGateway
{
    public string Name { get; }
    public string Host { get; }
    public string VpnProtocol { get; }
    public int Weight { get; }
}
