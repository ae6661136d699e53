using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Sites.Types;
using Xunit;
using VpnSite = Shared.Client.Vpn.Site;

namespace Shared.Tests.Logic;

public class SessionDetailsHandlerTests
{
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

        handler.UpdateSites([Site("office", connected: false), Site("lab", connected: true)]);
        Assert.Equal(1, updates);

        handler.UpdateSites([Site("office", connected: true), Site("lab", connected: true)]);
        Assert.Equal(2, updates);
        Assert.All(handler.Sites, site => Assert.True(site.Connected));
        Assert.Equal(["office-gw", "lab-gw"], handler.Sites.Select(site => site.Gateway));
    }
}
