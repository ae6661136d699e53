using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Vpn;

public class Site
{
    public Site(SiteInfo siteInfo)
    {
    }

    public string Name { get; }
    public string? Gateway { get; }
    public string? Description { get; set; }
    public int EntitlementCount { get; set; }
    public bool Connected { get; set; }
    public bool Unreachable { get; set; }
    public string? TrafficMode { get; set; }

    public static bool AreSitesEqual(List<Site> a, List<Site> b)
    {
        throw new NotImplementedException();
    }

    public static bool HasReachabilityChanged(List<Site> oldSites, List<Site> newSites)
    {
        throw new NotImplementedException();
    }
}
