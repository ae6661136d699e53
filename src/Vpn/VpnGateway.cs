namespace Shared.Vpn;

/// <summary>
/// A gateway of a VpnSite. DeadAt and the app-health fields are run-time state kept by
/// VpnProxySite; equality looks only at the configured fields.
/// </summary>
public class VpnGateway
{
    public string Id { get; set; } = "";
    public string Hostname { get; set; } = "";
    public int Port { get; set; }
    public string Protocol { get; set; } = "";
    public int Weight { get; set; }
    public DateTime DeadAt { get; set; }
    public uint AppsTotal { get; set; }
    public uint AppsUnhealthy { get; set; }
    public DateTime AppsHealthTime { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is VpnGateway other && Id == other.Id && Hostname == other.Hostname && Port == other.Port
               && Protocol == other.Protocol && Weight == other.Weight;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id, Hostname, Port, Protocol, Weight);
    }
}
