namespace Shared.Client.Tokens;

/// <summary>
/// One gateway of an entitled site; VpnProtocol is the site's "vpnProtocol" (e.g. "tls", "dtls").
/// </summary>
public class EntitlementSiteGateway
{
    public string Name { get; init; }
    public string Host { get; init; }
    public string VpnProtocol { get; init; }
    public int Weight { get; init; }
}
