using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Shared.Base.Exceptions;
using Shared.Base.Types;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Communication.Rpc;
using Shared.Debug;
using Shared.Extensions;
using Shared.Vpn;


namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// Drives the driver connection from periodic Process calls. Driver events arrive on other
    /// threads. Site updates are handed over under a lock on _siteStatusProvider and applied only
    /// inside Process.
    /// </summary>
    public class VpnDriverLogic
    {
        public LogicStatus Status { get; private set; }
        private bool _connected;
        private string? _ipV4;
        private string? _ipV6;
        private readonly IVpnDriver _vpnDriver;
        private readonly RetryTimer _vpnDriverReconnectRetryTimer;
        private readonly ISiteStatusProvider _siteStatusProvider;
        private readonly ICertificateProvider _certificateProvider;
        private readonly string _debugName;
        private bool _trySetLogLevel;
        private bool _canUnDeploy;
        private Logic.Components.Sites.Types.Sites? _updatedSites;

        public delegate void VpnDriverSettingsChangedDelegate(bool connected, string? ipV4, string? ipV6);
        public event VpnDriverSettingsChangedDelegate? OnVpnStatusUpdated;

        public delegate void NetworkIdleStatusDelegate(uint secondsIdle);
        public event NetworkIdleStatusDelegate? OnNetworkIdleStatus;

        public VpnDriverLogic(IVpnDriver vpnDriver, RetryTimer reconnectRetryTimer, ISiteStatusProvider siteStatusProvider, ICertificateProvider certificateProvider)
        {
            Status = LogicStatus.Working;
            _debugName = vpnDriver.DriverName;
            _vpnDriver = vpnDriver;
            _vpnDriverReconnectRetryTimer = reconnectRetryTimer;
            _vpnDriverReconnectRetryTimer.TimeoutBehavior = RetryTimer.Behavior.Inactive;
            _siteStatusProvider = siteStatusProvider;
            _certificateProvider = certificateProvider;
            _vpnDriver.OnSiteStatusChanged += HandleOnSiteStatusesChanged;
            _vpnDriver.OnError += HandleError;
            _vpnDriver.OnConnectionChanged += VpnDriverOnConnectionChanged;
            _vpnDriver.OnNetworkIdleStatus += HandleNetworkIdleStatus;
            _siteStatusProvider.OnSiteConfigUpdated += HandleOnSiteConfigUpdated;
            Log.OnLogLevelChanged += HandleLogLevelChanged;
        }

        public void Dispose()
        {
            _vpnDriver.OnSiteStatusChanged -= HandleOnSiteStatusesChanged;
            _vpnDriver.OnError -= HandleError;
            _vpnDriver.OnConnectionChanged -= VpnDriverOnConnectionChanged;
            _vpnDriver.OnNetworkIdleStatus -= HandleNetworkIdleStatus;
            _siteStatusProvider.OnSiteConfigUpdated -= HandleOnSiteConfigUpdated;
            Log.OnLogLevelChanged -= HandleLogLevelChanged;
            Log.Info(_debugName.CreateCallerLog("Closing connection."));
            _vpnDriver.Close();
        }

        public void Process(Time currentTime)
        {
            // Reset on every call. Idle is reached only after a successful pass with the driver in
            // sync.
            Status = LogicStatus.Working;
            if (!_vpnDriverReconnectRetryTimer.HasTimedOut(currentTime))
            {
                return;
            }

            try
            {
                // Restarted before the attempt, so an exception leaves a retry pending. Only a
                // successful pass resets the timer, so that the next pass runs at once.
                _vpnDriverReconnectRetryTimer.RestartTimer(currentTime);

                if (ProcessInternal())
                {
                    _vpnDriverReconnectRetryTimer.Reset();
                    if (!_vpnDriver.OutOfSync)
                    {
                        Status = LogicStatus.Idle;
                    }
                }
            }
            catch (IOException exception)
            {
                // IO and RPC errors are only logged; the pending retry timer brings the next
                // attempt.
                Log.Error(_debugName.CreateCallerLog($"Connection failed. Reason '{exception.Message}'."));
            }
            catch (RpcException exception)
            {
                Log.Debug(_debugName.CreateCallerLog($"Unexpected RPC error received. " +
                                                     $"Error '{exception.RpcError.ToString()}'."));
            }
            catch (FormatException e)
            {
                // Format and not-implemented errors mean the driver speaks an incompatible API.
                // They propagate instead of being retried.
                throw new ApiVersionIncompatibleException(e.Message, e);
            }
            catch (NotImplementedException e)
            {
                throw new ApiVersionIncompatibleException(e.Message, e);
            }
        }

        public void LogExtraInfo()
        {
            _vpnDriver.LogExtraInfo();
        }

        private bool ProcessInternal()
        {
            if (!_vpnDriver.Connected)
            {
                // While disconnected without prerequisites there is nothing to do, and the pass
                // counts as successful.
                if (!_siteStatusProvider.ArePrerequisitesFulfilled())
                {
                    return true;
                }
                Log.Info(_debugName.CreateCallerLog("Connecting."));
                _vpnDriver.Connect();
                // Every new connection gets the current log level.
                _trySetLogLevel = true;
            }

            if (_trySetLogLevel)
            {
                Log.Info(_debugName.CreateCallerLog($"Setting log level to '{Log.Level}'."));
                _vpnDriver.SetLogLevel(Log.Level);
                // Cleared only after SetLogLevel returns; if it throws, the next attempt tries
                // again.
                _trySetLogLevel = false;
            }

            if (!_siteStatusProvider.ArePrerequisitesFulfilled())
            {
                // VPND currently don't want to receive 'disconnect' when we are waiting for
                // e.g. re-authenticate, VPN certificate, Suspend etc. And also the configuration driver
                // currently don't handle disconnect requests gracefully either.
                // Therefore send the undeploy request if we should have been un-deployed.
                if (_canUnDeploy)
                {
                    Log.Info(_debugName.CreateCallerLog("Closing connection - waiting for prerequisites (re-authenticate || VPN certificate || Suspend)."));
                    _vpnDriver.Close();
                    _canUnDeploy = false;
                }
            }
            else
            {
                _canUnDeploy = true;
                if (_vpnDriver.Connected && _siteStatusProvider.SiteConfig != null)
                {
                    // The config is re-synchronized on every pass while prerequisites hold.
                    _vpnDriver.SynchronizeSiteConfig(_siteStatusProvider.SiteConfig);
                }
            }

            lock (_siteStatusProvider)
            {
                // This code manages a transaction ordering issue that occurs when both
                // the driver and a user trigger a status change about the same time.
                // Without this code the old status returns and the new is then lost.
                if (_updatedSites != null)
                {
                    Log.Debug(_debugName.CreateCallerLog("Applying site updates from the driver."));
                    // Applied under the same lock the driver callback writes under, so a queued
                    // update is never half-applied.
                    _siteStatusProvider.Sites = _updatedSites;
                    _updatedSites = null;
                }
            }
            var disconnectedSites = _siteStatusProvider.PopDisconnectedSites();
            // The driver is told about gateway disconnects only when there are some.
            if (disconnectedSites.Count > 0)
            {
                _vpnDriver.GatewayDisconnected(disconnectedSites);
            }

            return true;
        }

        private void HandleError(VpnErrorCode code, string message)
        {
            if (_siteStatusProvider.Suspended)
            {
                // if we are suspended we just drop all messages from vpnd
                Log.Debug("Ignoring driver error because this session is suspended");
                return;
            }

            Log.Warn(_debugName.CreateCallerLog($"Error: '{code}'. Message: {message}"));

            // A pending NextCaCert update is left as is. Otherwise a rejected certificate forces a
            // VPN certificate renewal.
            if (code.IsBadClientCertificate() && _certificateProvider.CertificationForceUpdate != CertificationForceUpdate.NextCaCert)
            {
                Log.Info(_debugName.CreateCallerLog($"Rejected the VPN certificate with '{message}'. Will renew it."));

                _certificateProvider.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
            }
        }

        private void HandleNetworkIdleStatus(uint secondsIdle)
        {
            if (_siteStatusProvider.Suspended)
            {
                // if we are suspended we just drop all messages from vpnd
                Log.Debug("Ignoring idle timeout update because this session is suspended");
                return;
            }

            OnNetworkIdleStatus?.Invoke(secondsIdle);
        }

        private void HandleOnSiteStatusesChanged(Logic.Components.Sites.Types.Sites sites, string? ip4, string? ip6)
        {
            if (_siteStatusProvider.Suspended)
            {
                // if we are suspended we just drop all messages from vpnd
                Log.Debug("Ignoring site update because this session is suspended");
                return;
            }

            // _connected starts false, so updates arriving before the first connection event are
            // dropped too.
            if (!_connected)
            {
                // We'll still see status updates after disconnect but we can't use them. Hence we filter them out here.
                // If we don't do this then we will not set all sites to disconnected.
                Log.Debug("Ignoring site update because driver disconnect is ongoing");
                return;
            }
            var sitesJoined = string.Join(";", sites.Statuses);
            Log.Debug(_debugName.CreateCallerLog($"Statuses: '{sitesJoined}'"));
            lock (_siteStatusProvider)
            {
                if(_updatedSites != null)
                {
                    // This may or may not be an error.
                    // We may have recieved updates from the driver without the application
                    // having triggered a cycle to apply them.
                    Log.Debug("Got new sites updated. Ignoring queued.");
                }

                // The latest update wins, and an unapplied earlier one is discarded.
                _updatedSites = sites;
            }
            _ipV4 = ip4;
            _ipV6 = ip6;
            OnVpnStatusUpdated?.Invoke(_connected, _ipV4, _ipV6);
        }

        private void HandleOnSiteConfigUpdated(Logic.Components.Sites.Types.SiteConfig siteConfig)
        {
            if (_siteStatusProvider.Suspended)
            {
                // if we are suspended we just drop all messages from vpnd
                Log.Debug("Ignoring site config update because this session is suspended");
                return;
            }

            Status = LogicStatus.Working;
        }

        private void VpnDriverOnConnectionChanged(bool connected)
        {
            if (_siteStatusProvider.Suspended)
            {
                Log.Debug("Ignoring driver connection update because this session is suspended");
                return;
            }

            if (!connected)
            {
                // The queued update is cleared in the same locked step. This stops a later Process
                // pass from restoring connected statuses after all sites were marked disconnected.
                lock (_siteStatusProvider)
                {
                    _updatedSites = null;
                    _siteStatusProvider.SetAllSitesDisconnected();
                }
            }

            _connected = connected;
            OnVpnStatusUpdated?.Invoke(_connected, _ipV4, _ipV6);
        }

        private void HandleLogLevelChanged(LogLevel logLevel)
        {
            // Picked up by the next ProcessInternal pass.
            _trySetLogLevel = true;
        }
    }
}
