/*
 * Tracks the VPN state of each site and rebuilds the connection configuration whenever tokens,
 * certificates or the override source IP change. Token, certificate and override IP events all
 * lead into UpdateSiteConfig. It builds a SiteConfig under a shared lock and publishes it through
 * OnSiteConfigUpdated. Status snapshots arrive through the Sites setter, which logs state changes
 * and raises OnVpndDisconnected for lost sites. When sites reject the client or gateway
 * certificate, it also asks the certificate provider for a forced renewal. Consumers poll
 * GetSitesOnChange, which returns the current snapshot and clears the change flag; all site state
 * is guarded by _internalLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Shared.Extensions;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Debug;
using Shared.Vpn;

namespace Shared.Client.Logic.Provider { 
    public class SiteStatusProvider : ISiteStatusProvider, IDisposable {
        private readonly ICertificateProvider _certificateProvider;
        private readonly ControllerUrl _controllerUrl;
        private readonly ITokenProvider _tokenProvider;
        private readonly OverrideSrcIpProvider _overrideSrcIpProvider;
        private readonly bool _isAlwaysOnHeadlessClient;
        private bool _suspended;
        /// <summary>
        /// Set when a new CA certificate arrives and cleared when the VPN certificate follows.
        /// While it is set, ArePrerequisitesFulfilled is false, so configs are built with no sites
        /// and status updates skip the renewal checks.
        /// </summary>
        private bool _waitingForVpnCertificate;
        private SiteConfig _siteConfig;
        /// <summary>
        /// Set by every write through SitesProp and cleared by GetSitesOnChange, so each new
        /// snapshot is reported as changed once.
        /// </summary>
        private bool _sitesChanged;

        public bool TamperProofing => _tokenProvider.AuthorizationData?.TamperProofing ?? false;

        /// <summary>
        /// The null-conditional means no authorization data gives null here and false for the
        /// persist flag below.
        /// </summary>
        public string ProxyAutoConfigUrl => _tokenProvider.AuthorizationData?.ProxyAutoConfigUrl;

        public bool ProxyAutoConfigPersist => _tokenProvider.AuthorizationData?.ProxyAutoConfigPersist ?? false;

        public event SiteConfigUpdated OnSiteConfigUpdated;
        public event VpndDisconnectedDelegate OnVpndDisconnected;

        /// <summary>
        /// Either value replaces the snapshot through the Sites setter after the flag is stored.
        /// When suspending, prerequisites already fail, so the renewal checks are skipped; on
        /// resume they run against the fresh Sites object.
        /// </summary>
        public bool Suspended {
            get => _suspended;
            set {
                _suspended = value;
                Sites = new Sites();
            }
        }

        private List<DisconnectedGateway> _disconnectedSites = new List<DisconnectedGateway>();
        private readonly object _internalLock = new object();
        private Sites _sitesProp = new Sites();

        public SiteStatusProvider(ControllerUrl controllerUrl, ITokenProvider tokenProvider, ICertificateProvider certificateProvider, OverrideSrcIpProvider overrideSrcIpProvider, bool isAlwaysOnHeadlessClient) {
            _controllerUrl = controllerUrl;
            _tokenProvider = tokenProvider;
            _certificateProvider = certificateProvider;
            _overrideSrcIpProvider = overrideSrcIpProvider;
            _isAlwaysOnHeadlessClient = isAlwaysOnHeadlessClient;

            // The CA event only sets the waiting flag, so no config is built from a new CA
            // certificate until the matching VPN certificate arrives and triggers the rebuild.
            _tokenProvider.OnClaimsTokenUpdated += UpdateSiteConfig;
            _tokenProvider.OnEntitlementTokensUpdated += UpdateSiteConfigAsync;
            _overrideSrcIpProvider.OnOverrideSrcUpdated += UpdateSiteConfig;
            _certificateProvider.OnVpnCertificateUpdated += HandleOnVpnCertificateUpdated;
            _certificateProvider.OnCaCertificateUpdated += HandleOnCaCertificateUpdated;
        }

        private void HandleOnCaCertificateUpdated() {
            _waitingForVpnCertificate = true;
        }

        private void HandleOnVpnCertificateUpdated() {
            _waitingForVpnCertificate = false;
            UpdateSiteConfig();
        }

        /// <summary>
        /// Only detaches the handlers; the injected providers are left to their owner.
        /// </summary>
        public void Dispose() {
            lock (_internalLock) {
                _tokenProvider.OnClaimsTokenUpdated -= UpdateSiteConfig;
                _tokenProvider.OnEntitlementTokensUpdated -= UpdateSiteConfigAsync;
                _overrideSrcIpProvider.OnOverrideSrcUpdated -= UpdateSiteConfig;
                _certificateProvider.OnVpnCertificateUpdated -= HandleOnVpnCertificateUpdated;
                _certificateProvider.OnCaCertificateUpdated -= HandleOnCaCertificateUpdated;
            }
        }

        /// <summary>
        /// Every assignment raises OnSiteConfigUpdated, even for an identical config, and it
        /// happens inside UpdateSiteConfig's lock, so handlers run while the lock is held.
        /// </summary>
        public SiteConfig SiteConfig {
            get => _siteConfig;
            private set {
                _siteConfig = value;
                NotifyOnSiteConfigUpdated(value);
            }
        }

        /// <summary>
        /// Returns true when the snapshot changed since the last call or is null, and clears the
        /// flag. The out value is always set, so a false result still hands back the current
        /// snapshot.
        /// </summary>
        public bool GetSitesOnChange(out Sites sites) {
            lock (_internalLock) {
                sites = SitesProp;
                if (!_sitesChanged && SitesProp != null) {
                    return false;
                }
                _sitesChanged = false;
                return true;
            }
        }

        /// <summary>
        /// The lock is re-entered when this is set from the Sites setter, which already holds it;
        /// Monitor locks allow that.
        /// </summary>
        private Sites SitesProp {
            get => _sitesProp;
            set {
                lock (_internalLock) {
                    _sitesProp = value;
                    _sitesChanged = true;
                }
            }
        }

        public Sites Sites {
            get {
                lock (_internalLock) {
                    return SitesProp;
                }
            }
            set {
                lock (_internalLock) {
                    // Compares old and new snapshots site by site. Sites missing from the new
                    // snapshot or with an unchanged state and error are skipped, and sites only in
                    // the new one are not logged.
                    foreach (var (site, existingStatus) in SitesProp.Statuses) {
                        if (!value.Statuses.TryGetValue(site, out var newStatus)) {
                            continue;
                        }
                        if (existingStatus.SiteState == newStatus.SiteState && existingStatus.Error == newStatus.Error) {
                            continue;
                        }
                        var newStatusError = !String.IsNullOrEmpty(newStatus.Error) ? $"Error '{newStatus.Error}'." : "";
                        // Up or Connected falling to Disconnected counts as a VPN failure and
                        // raises OnVpndDisconnected. Leaving Disconnected breaks out and is logged
                        // as connected below, while changes such as Connected to Up go to default
                        // and are not logged.
                        switch (existingStatus.SiteState) {
                            case SiteState.Up when newStatus.SiteState == SiteState.Disconnected:
                            case SiteState.Connected when newStatus.SiteState == SiteState.Disconnected:
                            case SiteState.Disconnected when newStatus.SiteState == SiteState.Disconnected && existingStatus.Error == "Suspended" && newStatus.Error != "Suspended": {
                                var message = $"VPN failure with status '{newStatus.SiteState}' on site '{site}'. {newStatusError}";
                                Log.Info(LogExtensions.CreateCallerLog(site, message));
                                OnVpndDisconnected?.Invoke(site);
                                continue;
                            }
                            case SiteState.Disconnected:
                                break;
                            default:
                                continue;
                        }
                        if (newStatus.SiteState != SiteState.Disconnected) {
                            Log.Info(LogExtensions.CreateCallerLog(site, $"VPN connected on site '{site}'. {newStatusError}"));
                        }
                    }

                    // Stored before the checks, so GetSitesOnChange sees the snapshot even when
                    // the prerequisites fail and the setter returns early.
                    SitesProp = value;

                    if (!ArePrerequisitesFulfilled()) {
                        return;
                    }

                    var requiresRenewal = SitesProp.Statuses.Count(status => NeedsVpnCertificateRenewal(status.Value));
                    // Count / 2 uses integer division: with 5 sites the threshold is 2, so 2
                    // rejecting sites force renewal, and with 1 site it is 0. A pending NextCaCert
                    // request is never replaced by VpnCert.
                    if (requiresRenewal > 0) {
                        Log.Info($"{requiresRenewal} sites require VPN certificate renewal.");

                        // Only update the certificate if the following is true:
                        //  1. The ForceUpdate is not to find the next CA
                        //  2. The count of sites requiring update are more or equal to half of all sites
                        if (requiresRenewal >= SitesProp.Statuses.Count / 2 && _certificateProvider.CertificationForceUpdate != CertificationForceUpdate.NextCaCert) {
                                Log.Info("VPN certificate is not compatible with more than half of the sites. Will renew the VPN certificate.");
                                Log.Info("Note to administrator: Check time synchronization (NTP) among your appliances.");
                                _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
                        }
                    }

                    // Runs after the client certificate check, so a bad gateway CA on any site
                    // overwrites a VpnCert request made just above with NextCaCert.
                    if (SitesProp.Statuses.Any(status => status.Value.VpnErrorCode.IsBadCACertificate())) {
                        Log.Info("VPN driver rejected the gateway certificate. Will check for the next CA certificate.");
                        _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.NextCaCert;
                    }

                    if (SitesProp.Statuses.All((status) => status.Value.SiteState == SiteState.Up))
                    {
                        Log.Info("Connected and logged into all sites.");
                    }

                    ParseSiteErrors(SitesProp.Statuses.Values);
                }
            }
        }

        /// <summary>
        /// Error codes are deduplicated first, so an integrity failure on several sites is logged
        /// once per update.
        /// </summary>
        private void ParseSiteErrors(IEnumerable<SiteStatus> siteStatuses) {
            var errorCodes = siteStatuses.Select(status => status.VpnErrorCode).Distinct();
            foreach (var vpnErrorCode in errorCodes) {
                switch (vpnErrorCode) {
                    case VpnErrorCode.IntegrityCheckFailed: {
                        Log.Info($"Integrity check failed. Client will reconnect.");
                        break;
                    }
                }
            }
        }

        private bool NeedsVpnCertificateRenewal(SiteStatus status) {
            return status.VpnErrorCode.IsBadClientCertificate();
        }

        /// <summary>
        /// Entries are changed in place and no new snapshot is assigned, so _sitesChanged stays as
        /// it was and GetSitesOnChange does not report this.
        /// </summary>
        public void SetAllSitesDisconnected() {
            lock (_internalLock) {
                foreach (var (_, site) in Sites.Statuses) {
                    site.Status = "disconnected";
                }
            }
        }

        /// <summary>
        /// Hands the accumulated list to the caller and starts a new one under the lock, so each
        /// entry is returned once.
        /// </summary>
        public List<DisconnectedGateway> PopDisconnectedSites() {
            lock (_internalLock) {
                var result = _disconnectedSites;
                _disconnectedSites = new List<DisconnectedGateway>();
                return result;
            }
        }

        /// <summary>
        /// NeedsRefresh still passes; only Expired tokens, a pending VPN certificate or suspension
        /// block building sites.
        /// </summary>
        public bool ArePrerequisitesFulfilled() {
            return _tokenProvider.ClaimsTokenValidity != TokenValidity.Expired &&
                   _tokenProvider.EntitlementTokensValidity != TokenValidity.Expired &&
                   !_waitingForVpnCertificate &&
                   !Suspended;
        }

        [PublicAPI]
        public bool IsLoggedInToGateway(string gatewayName) {
            // Takes the first status with this gateway name; no match gives null, which is not Up,
            // so the result is false.
            lock (_internalLock) {
                return Sites.Statuses.Values.FirstOrDefault(x => x.GatewayName == gatewayName)?.SiteState == SiteState.Up;
            }
        }

        /// <summary>
        /// Fits the event's task-returning signature: the rebuild runs synchronously and a
        /// completed task is returned.
        /// </summary>
        private System.Threading.Tasks.Task UpdateSiteConfigAsync(object obj) {
            UpdateSiteConfig(obj);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void UpdateSiteConfig(object obj) {
            UpdateSiteConfig();
        }

        public void UpdateSiteConfig() {
            lock (_internalLock) {
                // Without a claims token or authorization data nothing is built and the previous
                // SiteConfig stays published.
                if (_tokenProvider.ClaimsToken == null || _tokenProvider.AuthorizationData == null) {
                    return;
                }

                var sites = new List<Site>();
                // When prerequisites fail a config is still published, but with an empty site
                // list, which drops all sites.
                if (ArePrerequisitesFulfilled()) {
                    foreach (var entitlementToken in _tokenProvider.AuthorizationData.Tokens) {
                        // One site per entitlement token, with its SPA settings taken from the
                        // certificate provider.
                        var spa = _certificateProvider.GetSpa(entitlementToken).ToSpaConfig();
                        var site = SiteParser.CreateSite(entitlementToken, spa);
                        sites.Add(site);
                    }
                }

                var controllers = new List<string>();
                if (_controllerUrl != null) {
                    var controller = _controllerUrl.Url.Host;
                    // An unbracketed IPv6 host is bracketed so the port stays separable: fe80::1
                    // on port 443 becomes [fe80::1]:443, while a host name without colons is left
                    // as it is.
                    if (controller.Contains(":") && !controller.Contains("[")) {
                        controller = $"[{controller}]";
                    }
                    controller = $"{controller}:{_controllerUrl.Url.Port}";
                    controllers.Add(controller);
                }

                var ringfenceRules = new List<RingfenceContract>();
                // Each action of a rule becomes its own contract carrying the rule's name, so a
                // rule with three actions gives three entries. Ports falls back to Types when the
                // action has none.
                foreach (var rule in _tokenProvider.AuthorizationData.RingfenceRules) {
                    foreach (var action in rule.Actions) {
                        ringfenceRules.Add(new RingfenceContract {
                            Name = rule.Name,
                            Action = action.Action,
                            Direction = action.Direction,
                            Protocol = action.Protocol,
                            Hosts = action.Hosts,
                            Ports = action.Ports ?? action.Types 
                        });
                    }
                }

                // Minutes become seconds only when the idle timeout is enabled, so 15 gives 900;
                // otherwise 0 is sent.
                var networkTimeout = _tokenProvider.AuthenticationData.NetworkInactivityTimeoutEnabled ? 60 * _tokenProvider.AuthenticationData.InactivityTimeoutMinutes : 0;

                // Assigning through the property publishes the config. BlockLocalDnsRequests is on
                // if either the authentication or the authorization data asks for it, and all
                // three Verify flags follow TamperProofing.
                SiteConfig = new SiteConfig(sites) {
                    CaCert = _certificateProvider.CaCertificate,
                    ClientCertificateP12 = _certificateProvider.VpnCertificate,
                    DnsServers = _tokenProvider.AuthenticationData.DnsServers,
                    DnsSearchDomains = _tokenProvider.AuthenticationData.DnsSearchDomains,
                    PolicyDnsDomains = _tokenProvider.AuthorizationData.DnsSettings.ToDomains(),
                    DnsIpRegistrations = _tokenProvider.AuthorizationData.DnsSettings.ToDnsIpRegistrations(),
                    BlockLocalDnsRequests = _tokenProvider.AuthenticationData.BlockLocalDnsRequests ||
                                            _tokenProvider.AuthorizationData.BlockLocalDnsRequests,
                    EnforceWindowsNetworkProfileAsDomain = _tokenProvider.AuthenticationData.EnforceWindowsNetworkProfileAsDomain,
                    RingfenceRules = ringfenceRules,
                    VerifyFirewall = _tokenProvider.AuthorizationData.TamperProofing,
                    VerifyRoutes = _tokenProvider.AuthorizationData.TamperProofing,
                    VerifyAutoConfigUrl = _tokenProvider.AuthorizationData.TamperProofing,
                    Controllers = controllers,
                    Background = _isAlwaysOnHeadlessClient,
                    ProxyAutoConfigUrl = _tokenProvider.AuthorizationData.ProxyAutoConfigUrl,
                    ProxyAutoConfigUrlPersist = _tokenProvider.AuthorizationData.ProxyAutoConfigPersist,
                    OverrideSrcIp = _overrideSrcIpProvider.OverrideSrcIp,
                    NetworkIdleTimeout = networkTimeout
                };
            }
        }

        private void NotifyOnSiteConfigUpdated(SiteConfig siteConfig) {
            Log.Debug(siteConfig?.ToString());
            OnSiteConfigUpdated?.Invoke(siteConfig);
        }
    }
}
