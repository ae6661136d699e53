namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    public class SessionDetailsContract
    {
        public bool Connected { get; set; }
        public string? Ip4 { get; set; }
        public string? Ip6 { get; set; }
        public string? Username { get; set; }
        public bool RingfenceEnabled { get; set; }
        public bool DeviceProxyEnabled { get; set; }
        public bool Suspended { get; set; }
        public bool SuspendedByPolicy { get; set; }
        public bool PortalBannerShown { get; set; }
    }
}
