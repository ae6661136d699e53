/*
 * Holds one site's configuration and gives it value equality. Equals compares the scalar fields
 * directly, the three lists element by element and in order, and the SPA setting through
 * object.Equals. GetHashCode mixes only the scalar fields, so sites that are equal always hash the
 * same.
 */
using Shared.Client.Spa;

namespace Shared.Vpn;

/// <summary>
/// One site of a VpnDeployment. Equal when the configuration is equal; the gateways' run-time
/// state does not count.
/// </summary>
public class VpnSite
{
    public string Name { get; set; } = "";
    public string Ip4 { get; set; } = "";
    public string Ip6 { get; set; } = "";
    public List<string> Routes { get; set; } = new();
    public List<string> ExcludedRoutes { get; set; } = new();
    public List<VpnGateway> Gateways { get; set; } = new();
    public SpaConfigWithMode SpaConfigWithMode { get; set; }
    public bool EntitlementBasedRouting { get; set; }
    public string? ConnectionBrokers { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is VpnSite other
               && Name == other.Name && Ip4 == other.Ip4 && Ip6 == other.Ip6
               && Routes.SequenceEqual(other.Routes)
               && ExcludedRoutes.SequenceEqual(other.ExcludedRoutes)
               && Gateways.SequenceEqual(other.Gateways)
               && Equals(SpaConfigWithMode, other.SpaConfigWithMode)
               && EntitlementBasedRouting == other.EntitlementBasedRouting
               && ConnectionBrokers == other.ConnectionBrokers;
    }

    /// <summary>
    /// The lists are left out of the hash, so two sites that differ only in routes or gateways
    /// share a hash but still compare unequal.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Ip4, Ip6, EntitlementBasedRouting, ConnectionBrokers);
    }
}
