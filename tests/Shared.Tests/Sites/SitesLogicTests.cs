using Shared.Base.Types;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Gateway.Factory;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Provider;
using Xunit;

namespace Shared.Tests.Sites;

public class SitesLogicTests
{
    private static Client.Logic.Components.Sites.Types.Sites Statuses(params (string Site, string Status)[] statuses) =>
        new(statuses.ToDictionary(status => status.Site, status => new SiteStatus { Status = status.Status, GatewayName = status.Site + "-gw" }));

    [Fact]
    public async Task SitesAreAddedAndRemovedOnlyWhenTheDriverStatusesChanged()
    {
        // No authorization data: a site that comes up has no gateway to log in to.
        var sitesLogic = new SitesLogic(new GatewayLogicFactory(null!, new TokenProvider(), null!, null!, null!, null!, null!));
        var time = Time.GetTimeInSecondsSinceStart();

        await sitesLogic.SynchronizeSitesAsync(Statuses(("office", "disconnected"), ("lab", "up")), true, time);
        Assert.Equal(["office", "lab"], sitesLogic.GetSites().Select(site => site.Name));
        Assert.Equal([true, false], sitesLogic.GetSites().Select(site => site.Unreachable));
        Assert.Equal(["office-gw", "lab-gw"], sitesLogic.GetSites().Select(site => site.Gateway));
        Assert.Equal(SessionLogic.ConnectedSitesStatus.None, sitesLogic.GetConnectedSites());
        Assert.True(sitesLogic.AppSourceProvidersChanged(out var sources));
        Assert.Equal(2, sources.Count());
        Assert.False(sitesLogic.AppSourceProvidersChanged(out _));

        await sitesLogic.SynchronizeSitesAsync(Statuses(("lab", "up")), true, time);
        Assert.Equal(["lab"], sitesLogic.GetSites().Select(site => site.Name));
        Assert.True(sitesLogic.AppSourceProvidersChanged(out sources));
        Assert.Single(sources);

        await sitesLogic.SynchronizeSitesAsync(Statuses(("lab", "up"), ("depot", "connected")), false, time);
        Assert.Equal(["lab"], sitesLogic.GetSites().Select(site => site.Name));
        await sitesLogic.SynchronizeSitesAsync(Statuses(("lab", "up"), ("depot", "connected")), true, time);
        Assert.Equal(["depot", "lab"], sitesLogic.GetSites().Select(site => site.Name).Order());
        Assert.Equal(LogicStatus.Working, sitesLogic.Status);
        await sitesLogic.DisposeAsync();
    }
}
