namespace Shared.Vpn;

public class VpnGateway
{
    public string Id { get; set; }
    public string Hostname { get; set; }
    public int Port { get; set; }
    public string Protocol { get; set; }
    public int Weight { get; set; }
    public DateTime DeadAt { get; set; }
    public uint AppsTotal { get; set; }
    public uint AppsUnhealthy { get; set; }
    public DateTime AppsHealthTime { get; set; }
}
