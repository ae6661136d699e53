using Shared.Client.Logic.Components.Sites.Types;
using Shared.Vpn;

namespace Shared.Proxy
{
    public static class SiteConfigToDeploy
    {
        public static VpnDeployment ConvertToVpnDeployment(SiteConfig siteConfig)
        {
            throw new NotImplementedException();
        }

        public static Dictionary<string, SiteStatus> ConvertToSiteStatus(string site, string gatewayId, string gatewayHost, string gatewayIp, VpnSiteStatus status, VpnErrorCode vpnErrorCode, string? natMode)
        {
            throw new NotImplementedException();
        }
    }
}
