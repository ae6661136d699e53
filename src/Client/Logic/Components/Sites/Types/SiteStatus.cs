using Shared.Vpn;

namespace Shared.Client.Logic.Components.Sites.Types
{
    public class SiteStatus
    {
        public SiteState SiteState { get; }
        public string? Status { get; set; }
        public string? Error { get; set; }
        public string? GatewayName { get; set; }
        public string? Host { get; set; }
        public string? Ip { get; set; }
        public string? NatMode { get; set; }
        public VpnErrorCode VpnErrorCode { get; set; }
    }
}
