/*
 * Keeps one mutable snapshot of the session's status, user, entitlements, sites and DNS settings.
 * Callers feed it through the On…, Update and Suspend/Resume methods, and it raises events so
 * listeners can reread the properties. Session details and web status are separate objects with
 * separate events. Both entitlement updates and site updates recompute which connected sites
 * should be told about unreachable ones. CleanUp replaces every object, so a listener still
 * holding an old reference keeps stale data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Session
{
    public class SessionDetailsHandler
    {
        public SessionDetailsContract SessionDetails { get; private set; } = new();
        public List<Vpn.Site> Sites { get; private set; } = new();
        public List<SiteEntitlements> SiteEntitlements { get; private set; } = new();
        public WebStatusContract WebStatus { get; private set; } = new();

        public delegate void SessionDetailsUpdated();

        public delegate void SitesUnreachableUpdated(List<string> fallbackSites, List<string> unreachableSites);

        public event SessionDetailsUpdated? OnSessionDetailsUpdated;
        public event SitesUnreachableUpdated? OnSitesUnreachableUpdated;
        public event Action? OnWebStatusUpdated;

        /// <summary>
        /// The entitlements of each site, by site name, as they are written to entitlements.json.
        /// </summary>
        public Dictionary<string, List<EntitlementContract>> GetEntitlementsContracts()
        {
            return SiteEntitlements.GroupBy(site => site.Name)
                .ToDictionary(group => group.Key, group => group.SelectMany(site => site.Entitlements).ToList());
        }

        public void OnNewVpnStatus(bool connected, string ipv4, string ipv6)
        {
            SessionDetails.Connected = connected;
            SessionDetails.Ip4 = ipv4;
            SessionDetails.Ip6 = ipv6;

            OnSessionDetailsUpdated?.Invoke();
        }

        public void OnNewClaimsToken(AuthenticationData? authenticationData)
        {
            // The session event fires before the web status below is updated, so its listeners
            // still see the previous login state.
            SessionDetails.Username = authenticationData?.ClaimsToken.Info.Username;
            OnSessionDetailsUpdated?.Invoke();

            WebStatus.DistinguishedName = authenticationData?.ClaimsToken.Info.DistinguishedName;
            // A null argument clears the identity and DNS values and counts as logged out.
            WebStatus.LoggedIn = authenticationData is not null;
            WebStatus.IdpDnsServers = authenticationData?.DnsServers;
            WebStatus.IdpDnsSearchDomains = authenticationData?.DnsSearchDomains;
            // This resets the flag on every new token; entitlement updates can only OR further
            // blocking onto it.
            WebStatus.BlockLocalDnsRequests = authenticationData?.BlockLocalDnsRequests ?? false;
            OnWebStatusUpdated?.Invoke();
        }

        public void OnClaimsTokenExpired()
        {
            WebStatus.LoggedIn = false;
            OnWebStatusUpdated?.Invoke();
        }

        public Task OnNewEntitlementTokensAsync(AuthorizationData authorizationData)
        {
            SessionDetails.RingfenceEnabled = authorizationData.RingfenceRules.Count > 0;
            SessionDetails.DeviceProxyEnabled = !string.IsNullOrEmpty(authorizationData.ProxyAutoConfigUrl);
            SiteEntitlements = authorizationData.SiteEntitlements;

            OnSessionDetailsUpdated?.Invoke();
            // Runs with the new entitlements against whatever Sites currently holds, even if the
            // sites have not changed.
            TriggerOnUnreachableSitesUpdated();

            var (dnsServers, dnsSearchDomains) = authorizationData.DnsSettings.ToDomainsExt();
            // An empty entitlement list falls back to the identity-provider values stored by the
            // last claims token, which are null if none arrived yet.
            WebStatus.DnsServers = dnsServers.Count > 0 ? dnsServers : WebStatus.IdpDnsServers;
            WebStatus.DnsSearchDomains = dnsSearchDomains.Count > 0 ? dnsSearchDomains : WebStatus.IdpDnsSearchDomains;
            WebStatus.BlockLocalDnsRequests |= authorizationData.BlockLocalDnsRequests;
            OnWebStatusUpdated?.Invoke();
            return Task.CompletedTask;
        }

        public void Suspend(bool byPolicy)
        {
            SessionDetails.Suspended = true;
            SessionDetails.SuspendedByPolicy = byPolicy;
            OnSessionDetailsUpdated?.Invoke();
        }

        public void Resume()
        {
            SessionDetails.Suspended = false;
            SessionDetails.SuspendedByPolicy = false;
            OnSessionDetailsUpdated?.Invoke();
        }

        public void OnPortalBannerShown()
        {
            // Raises no event, so listeners see the flag only on their next read.
            SessionDetails.PortalBannerShown = true;
        }

        public void UpdateSites(List<Vpn.Site> sites)
        {
            // An equal list leaves Sites untouched and raises no events.
            if (Vpn.Site.AreSitesEqual(sites, Sites))
            {
                return;
            }

            // Computed before Sites is replaced, because it compares the old list with the new
            // one.
            var hasReachabilityChanged = Vpn.Site.HasReachabilityChanged(Sites, sites);
            Sites = sites;
            OnSessionDetailsUpdated?.Invoke();

            if (hasReachabilityChanged)
            {
                TriggerOnUnreachableSitesUpdated();
            }
        }

        protected void TriggerOnUnreachableSitesUpdated()
        {
            var unreachableSitesNames = Sites.Where(x => x.Unreachable).Select(x => x.Name).ToList();
            var connectedSites = Sites.Where(x => x.Connected).Select(x => x.Name).ToList();
            // Example: entitlements A (one entry with a PrimarySite) and B (none), with A and B
            // both connected, gives fallback [A]. An entitled name that is not connected is
            // dropped.
            var fallbackSiteNames = SiteEntitlements
                .Where(x => x.Entitlements.Any(y => !string.IsNullOrEmpty(y.PrimarySite)))
                .Select(siteEntitlement => siteEntitlement.Name)
                .Where(x => connectedSites.Contains(x))
                .ToList();

            // When no site qualifies, no event is raised at all, even if some sites are
            // unreachable.
            if (!fallbackSiteNames.Any())
            {
                Log.Debug("No fallback sites available. Not notifying any gateway about unreachable sites change.");
                return;
            }

            Log.Info($"Notifying fallback sites: {fallbackSiteNames.ToQuotedArrayString()} " +
                     $"about unreachable sites: {unreachableSitesNames.ToQuotedArrayString()}");
            OnSitesUnreachableUpdated?.Invoke(fallbackSiteNames, unreachableSitesNames);
        }

        public void CleanUp()
        {
            SessionDetails = new SessionDetailsContract();
            Sites = new();
            SiteEntitlements = new();
            WebStatus = new();
            // Only the session event fires, so web status listeners are not told about the reset.
            OnSessionDetailsUpdated?.Invoke();
        }
    }
}
