/*
 * Holds one site's display state, built from a SiteInfo and then filled in through its setters.
 * The static helpers compare two lists of these, either element by element or only by which site
 * names are unreachable.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Vpn;

/// <summary>
/// A site as the UI shows it. Two sites are equal when everything shown is equal.
/// </summary>
public class Site
{
    public Site(SiteInfo siteInfo)
    {
        // Name takes the site id, not the site's display name.
        Name = siteInfo.SiteId;
        Gateway = siteInfo.GatewayName;
    }

    public string Name { get; }
    public string? Gateway { get; }
    public string? Description { get; set; }
    public int EntitlementCount { get; set; }
    public bool Connected { get; set; }
    public bool Unreachable { get; set; }
    public string? TrafficMode { get; set; }

    public static bool AreSitesEqual(List<Site>? a, List<Site>? b)
    {
        // Two null lists are equal and one null list is not. Otherwise order matters, so [A, B]
        // against [B, A] gives false.
        return a == null || b == null ? a == b : a.SequenceEqual(b);
    }

    /// <summary>
    /// True when the set of unreachable site names differs between the two lists.
    /// </summary>
    public static bool HasReachabilityChanged(List<Site>? oldSites, List<Site>? newSites)
    {
        // A null list counts as empty. Comparing sets of names ignores order and duplicates, so [A
        // unreachable] against [B reachable, A unreachable] gives false.
        var oldUnreachable = (oldSites ?? new()).Where(site => site.Unreachable).Select(site => site.Name).ToHashSet();
        return !oldUnreachable.SetEquals((newSites ?? new()).Where(site => site.Unreachable).Select(site => site.Name));
    }

    public override bool Equals(object? obj)
    {
        return obj is Site other && Name == other.Name && Gateway == other.Gateway && Description == other.Description
               && EntitlementCount == other.EntitlementCount && Connected == other.Connected
               && Unreachable == other.Unreachable && TrafficMode == other.TrafficMode;
    }

    public override int GetHashCode()
    {
        // Uses a subset of the fields that Equals compares, so equal sites still hash alike.
        return HashCode.Combine(Name, Gateway, Connected, Unreachable);
    }

    public override string ToString()
    {
        return $"Name: {Name}, Gateway: {Gateway}, Connected: {Connected}, Unreachable: {Unreachable}";
    }
}
