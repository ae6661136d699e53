/*
 * Keeps one SiteLogic per site id and keeps that set matched to the site status map the caller
 * supplies. SynchronizeSitesAsync is the main entry point. When told the map changed, it adds and
 * removes SiteLogic instances to match the map's keys. It then processes the sites that need it on
 * the thread pool, updates Status and tracks how long every site has been unreachable. Each
 * SiteLogic's app source reports changes through a handler that sets a flag, and
 * AppSourceProvidersChanged reads and clears that flag; both take a lock on the site dictionary.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.Session;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites
{
    public class SitesLogic : IClientAppSourcesProvider, IAsyncDisposable
    {
        private readonly IGatewayLogicFactory _gatewayLogicFactory;
        private readonly Dictionary<string, SiteLogic> _siteLogics;
        public event Func<Task> OnAllSitesUnavailableAsync;
        private DateTimeOffset? _allSitesDownTimeStamp;
        /// <summary>
        /// Together these decide what AppSourceProvidersChanged reports: the flag is set by source
        /// change events, and the count is the site count that method last reported.
        /// </summary>
        private bool _appSourceChanged;
        private int _appSourceCount;
        public LogicStatus Status { get; private set; }

        public SitesLogic(IGatewayLogicFactory gatewayLogicFactory)
        {
            _gatewayLogicFactory = gatewayLogicFactory;
            _siteLogics = new Dictionary<string, SiteLogic>();
        }

        /// <summary>
        /// Zero connected sites gives None, which also covers having no sites at all. Fewer than
        /// all gives Partially, and every site gives All. With three sites and two connected, the
        /// second case matches and the result is Partially.
        /// </summary>
        public SessionLogic.ConnectedSitesStatus GetConnectedSites()
        {
            var activeSites = _siteLogics.Values.Count(logic => logic.IsConnected);
            switch (activeSites)
            {
                case 0:
                    return SessionLogic.ConnectedSitesStatus.None;
                case var _ when activeSites != _siteLogics.Values.Count:
                    return SessionLogic.ConnectedSitesStatus.Partially;
                default:
                    return SessionLogic.ConnectedSitesStatus.All;
            }
        }

        public List<Vpn.Site> GetSites()
        {
            return _siteLogics?.Select(pair => pair.Value)
                .Select(siteLogic => new Vpn.Site(siteLogic.SiteInfo)
                {
                    Connected = siteLogic.IsConnected,
                    Unreachable = siteLogic.Unreachable,
                    TrafficMode = siteLogic.TrafficMode,
                })
                .ToList();
        }

        /// <summary>
        /// Reports a change when a source raised a change event or when the site count differs from
        /// the last reported count. With two sites last reported and a third added, 3 != 2 gives
        /// true. On true it stores the count and clears the flag, so later calls return false until
        /// something changes again.
        /// </summary>
        public bool AppSourceProvidersChanged(out IEnumerable<IClientAppSourceProvider> sources)
        {
            lock (_siteLogics)
            {
                if (!_appSourceChanged && (_appSourceCount == _siteLogics.Count))
                {
                    sources = null;
                    return false;
                }
                // A deferred query over the live dictionary values, evaluated when the caller
                // enumerates it rather than inside this lock.
                sources = _siteLogics.Values.Select((logic) => logic.ClientAppSource);
                _appSourceCount = _siteLogics.Count;
                _appSourceChanged = false;
                return true;
            }
        }

        public void ResetAllSitesDownTimeStamp()
        {
            _allSitesDownTimeStamp = null;
        }

        public async Task SynchronizeSitesAsync(Types.Sites sites, bool hasChanged, Time currentTime)
        {
            Status = LogicStatus.Working;

            if (hasChanged)
            {
                UpdateSites(sites);
            }

            await ProcessSitesAsync(currentTime, sites.Statuses).ConfigureAwait(false);

            // All() is true for an empty set, so with no sites Status also becomes Idle. Any
            // disconnected site leaves it Working.
            if (EverySiteLogicIsConnected())
            {
                Status = LogicStatus.Idle;
            }

            // The count check keeps an empty site list from counting as all unreachable.
            if (AreSitesUnreachable() && (_siteLogics.Count > 0))
            {
                // The first sync that finds every site unreachable stamps the time, and a later
                // sync more than a minute after the stamp raises the event and clears the stamp.
                // Stamped at 0 s, a sync at 50 s does nothing and one at 65 s raises the event.
                // The window is only checked when this method runs.
                _allSitesDownTimeStamp ??= DateTimeOffset.UtcNow;
                if ((DateTimeOffset.UtcNow - _allSitesDownTimeStamp.Value).TotalMinutes > 1)
                {
                    _allSitesDownTimeStamp = null;
                    await AsyncEvent.InvokeAsync(OnAllSitesUnavailableAsync).ConfigureAwait(false);
                }
            }
            else if (_allSitesDownTimeStamp != null)
            {
                // Any reachable site drops the stamp, so the minute must pass without a break.
                _allSitesDownTimeStamp = null;
            }
        }

        public void NotifySitesUnreachableUpdated(List<string> fallbackSites, List<string> unreachableSites)
        {
            foreach (var fallbackSite in fallbackSites)
            {
                if (_siteLogics.TryGetValue(fallbackSite, out var siteLogic))
                {
                    siteLogic.NotifySitesUnreachableUpdated(unreachableSites);
                }
            }
        }

        /// <summary>
        /// Disposes every SiteLogic in parallel and waits. A throwing Dispose is logged by
        /// WaitForTasksAsync, not rethrown, and the dictionary is cleared afterwards.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Log.Debug($"Dispose all {_siteLogics.Count} siteLogics");
            await WaitForTasksAsync(_siteLogics.Select(siteLogic => Task.Run(() => { siteLogic.Value.Dispose(); }))
                .ToList()).ConfigureAwait(false);
            _siteLogics.Clear();
        }

        /// <summary>
        /// Takes the same lock as AppSourceProvidersChanged, so setting and clearing the flag
        /// cannot interleave.
        /// </summary>
        private void ClientAppSourceChanged(string id)
        {
            lock (_siteLogics)
            {
                Log.Debug(id.CreateCallerLog("AppSource updated"));
                _appSourceChanged = true;
            }

        }

        /// <summary>
        /// Removes SiteLogics whose id is missing from the new statuses, then creates one for each
        /// new id. Both id lists are materialized first, because changing a Dictionary while
        /// enumerating it throws.
        /// </summary>
        private void UpdateSites(Types.Sites sites)
        {
            var newSiteIds = sites.Statuses.Keys.ToList();
            var deletedSites = FindDeletedSiteLogics(newSiteIds);
            foreach (var site in deletedSites)
            {
                if (_siteLogics.ContainsKey(site))
                {
                    Log.Info($"Removing Site '{site}' as it doesn't exist anymore.");
                    RemoveSiteLogic(site);
                }
            }

            foreach (var site in FindNewSites(newSiteIds))
            {
                Log.Debug($"Add sitelogic with id '{site}'");
                _siteLogics[site] = CreateSiteLogic(site);
            }
        }

        private SiteLogic CreateSiteLogic(string siteId)
        {
            var siteLogic = new SiteLogic(siteId, _gatewayLogicFactory);
            siteLogic.ClientAppSource.OnSourceChanged += ClientAppSourceChanged;
            return siteLogic;
        }

        /// <summary>
        /// Unsubscribes before disposing, so the removed site's source no longer sets the change
        /// flag here.
        /// </summary>
        private void RemoveSiteLogic(string siteId)
        {
            _siteLogics[siteId].ClientAppSource.OnSourceChanged -= ClientAppSourceChanged;
            _siteLogics[siteId].Dispose();
            _siteLogics.Remove(siteId);
        }

        /// <summary>
        /// Sites absent from the status map are skipped. A site is processed only when it reports
        /// NeedsUpdate or its state is not Up. All chosen sites run concurrently and are awaited
        /// together.
        /// </summary>
        private async Task ProcessSitesAsync(Time currentTime,
            IReadOnlyDictionary<string, SiteStatus> siteStatuses)
        {
            var tasks = new List<Task>();

            foreach (var logicPair in _siteLogics)
            {
                var siteLogic = logicPair.Value;
                var siteId = siteLogic.SiteInfo.SiteId;
                if (!siteStatuses.TryGetValue(siteId, out var siteStatus))
                {
                    Log.Debug($"Site {siteId} is not found in the statuses. Skipping it.");
                    continue;
                }

                if (siteLogic.NeedsUpdate || (siteStatus.SiteState != SiteState.Up))
                {
                    tasks.Add(Task.Run(() => { siteLogic.Process(siteStatus, currentTime); }));
                }
            }

            await WaitForTasksAsync(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Logs instead of rethrowing. Awaiting WhenAll rethrows only the first exception, so only
        /// that one is logged.
        /// </summary>
        private static async Task WaitForTasksAsync(List<Task> tasks)
        {
            try
            {
                await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(
                    $"Exception of type '{e.GetType()}' " +
                    $"with message '{e.Message}' and stacktrace '{e.StackTrace}']");
            }
        }

        private bool EverySiteLogicIsConnected()
        {
            return _siteLogics.Values.All(siteLogic => siteLogic.IsConnected);
        }

        private bool AreSitesUnreachable()
        {
            return _siteLogics.Values.All(siteLogic => siteLogic.Unreachable);
        }

        /// <summary>
        /// A null list yields no new ids.
        /// </summary>
        private IEnumerable<string> FindNewSites(IList<string> siteIds)
        {
            return siteIds?
                       .Where(siteId => !_siteLogics.ContainsKey(siteId))
                       .ToList()
                   ?? new List<string>();
        }

        /// <summary>
        /// A null list deletes nothing.
        /// </summary>
        private IEnumerable<string> FindDeletedSiteLogics(ICollection<string> siteIds)
        {
            return siteIds == null
                ? new List<string>()
                : _siteLogics
                    .Select(sitePair => sitePair.Value)
                    .Select(siteLogic => siteLogic.SiteInfo.SiteId)
                    .Where(siteId => !siteIds.Contains(siteId))
                    .ToList();
        }
    }
}
