/*
 * Exercises SessionDetailsHandler on its own, with no controller. Sites are fed in through
 * UpdateSites and authorization data through OnNewEntitlementTokensAsync. The tests watch its two
 * events, its Sites and its entitlement lookup, and every VpnSite comes from the Site helper so
 * gateway names are predictable.
 */
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Tokens;
using Xunit;
using VpnSite = Shared.Client.Vpn.Site;

namespace Shared.Tests.Logic;

public class SessionDetailsHandlerTests
{
    /// <summary>
    /// The gateway name is the site name plus "-gw". For example, "office" gives "office-gw", which
    /// the first test reads back through Sites.
    /// </summary>
    private static VpnSite Site(string name, bool connected, bool unreachable = false) =>
        new(new SiteInfo(name) { GatewayName = name + "-gw" }) { Connected = connected, Unreachable = unreachable };

    [Fact]
    public void SitesAreReplacedAndAnnouncedOnlyWhenSomethingShownChanged()
    {
        var handler = new SessionDetailsHandler();
        var updates = 0;
        handler.OnSessionDetailsUpdated += () => updates++;

        handler.UpdateSites([Site("office", connected: false), Site("lab", connected: true)]);
        Assert.Equal(1, updates);

        // These are the same names and connection states as before, so the count stays at 1: an
        // identical list raises no event.
        handler.UpdateSites([Site("office", connected: false), Site("lab", connected: true)]);
        Assert.Equal(1, updates);

        handler.UpdateSites([Site("office", connected: true), Site("lab", connected: true)]);
        Assert.Equal(2, updates);
        Assert.All(handler.Sites, site => Assert.True(site.Connected));
        Assert.Equal(["office-gw", "lab-gw"], handler.Sites.Select(site => site.Gateway));
    }

    [Fact]
    public async Task EntitlementsNameTheConnectedSitesWithAPrimarySiteAsFallbacksForTheUnreachable()
    {
        var handler = new SessionDetailsHandler();
        (List<string> fallback, List<string> unreachable)? notified = null;
        handler.OnSitesUnreachableUpdated += (fallback, unreachable) => notified = (fallback, unreachable);
        // Only "far" is unreachable. Its entitlement names "far" as primary site, "office" names
        // itself and "lab" names none, and the assertions below trace this to a fallback list of
        // ["office"] and an unreachable list of ["far"].
        handler.UpdateSites([Site("office", connected: true), Site("lab", connected: true), Site("far", connected: false, unreachable: true)]);

        await handler.OnNewEntitlementTokensAsync(new AuthorizationData
        {
            RingfenceRules = [],
            DnsSettings = [],
            SiteEntitlements =
            [
                new SiteEntitlements("office", [new EntitlementContract { Name = "mail", PrimarySite = "office" }]),
                new SiteEntitlements("lab", [new EntitlementContract { Name = "wiki" }]),
                new SiteEntitlements("far", [new EntitlementContract { Name = "files", PrimarySite = "far" }])
            ]
        });

        Assert.Equal(["office"], notified?.fallback);
        Assert.Equal(["far"], notified?.unreachable);
        Assert.Equal(["mail"], handler.GetEntitlementsContracts()["office"].Select(entitlement => entitlement.Name));
    }
}
