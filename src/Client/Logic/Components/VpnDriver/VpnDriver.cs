/*
 * Adapts a VpnDriverCommunication channel into the driver interface used by session logic. The
 * constructor subscribes to the channel's events, which are re-raised as this class's own events,
 * and the class tracks whether the channel is connected and which site configuration was last
 * deployed. SynchronizeSiteConfig deploys only when the configuration differs from the recorded
 * one. Disconnection, resume after a pause, RPC failure and cancellation clear that record, so
 * the next call deploys again. Every site reported as disconnected is also raised as a control
 * channel error.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Debug;
using Shared.Service.Interfaces;
using Shared.Vpn;
using System;
using Shared.Communication.Rpc;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public class VpnDriver : IVpnDriver, IVpnDriverControlChannelCommunication
    {
        public VpnDriver(ITextCommunicationFactory communicationFactory, IPlatformTools platformTools)
        {
            var communication = new VpnDriverCommunication(communicationFactory);
            _debugName = DriverName;
            _communication = communication;
            _platformTools = platformTools;
            _communication.OnError += NotifyOnCommunicationError();
            _communication.OnStatusChanged += OnCommunicationStatusChanged;
            _communication.OnSiteStatusChanged += NotifyOnSiteStatusChanged;
            _communication.OnSendToMessageReceived += NotifyOnControlChannelMessageReceived;
            _communication.OnSendToErrorReceived += NotifyOnControlChannelErrorReceived;
            _communication.OnPauseOrResumeReceived += OnPauseOrResumeReceived;
            _communication.OnNetworkIdleStatusReceived += NotifyOnNetworkIdleStatusReceived;
        }

        public void Dispose()
        {
            Close();
            _communication.OnError -= NotifyOnCommunicationError();
            _communication.OnStatusChanged -= OnCommunicationStatusChanged;
            _communication.OnSiteStatusChanged -= NotifyOnSiteStatusChanged;
            _communication.OnSendToMessageReceived -= NotifyOnControlChannelMessageReceived;
            _communication.OnSendToErrorReceived -= NotifyOnControlChannelErrorReceived;
            _communication.OnPauseOrResumeReceived -= OnPauseOrResumeReceived;
            _communication.OnNetworkIdleStatusReceived -= NotifyOnNetworkIdleStatusReceived;
        }

        public void Close()
        {
            // Closing is skipped when not connected, so calling Close twice, or before Connect,
            // does nothing.
            if (Connected)
            {
                _communication.Close();
                Connected = false;
            }
        }

        public void UnDeploy()
        {
            // The channel is told to undeploy only when a configuration is recorded; the record
            // is cleared and the channel closed either way.
            if (_synchronizedSiteConfig != null)
            {
                _communication.UnDeploy();
            }

            _synchronizedSiteConfig = null;
            Close();
        }

        public void Connect()
        {
            _communication.Connect();
            Connected = true;
        }

        public void SetLogLevel(LogLevel logLevel) => _communication.SetLogLevel(logLevel);

        public void LogExtraInfo() => _communication.LogExtraInfo();

        public void SynchronizeSiteConfig(SiteConfig siteConfig)
        {
            // Compared with ==, so passing the configuration already recorded returns without any
            // call to the channel.
            if (_synchronizedSiteConfig == siteConfig)
            {
                return;
            }

            // Recorded before the channel call, so while it runs OutOfSync is true and the record
            // already holds the new value.
            _synchronizedSiteConfig = siteConfig;

            Log.Trace(_debugName.CreateCallerLog($"SiteConfig '{siteConfig}'."));
            OutOfSync = true;

            try
            {
                // A configuration with no sites undeploys instead of deploying: Sites.Count 0
                // calls UnDeploy, and Sites.Count 2 calls Deploy.
                if (siteConfig.Sites.Count > 0)
                {
                    _communication.Deploy(siteConfig);
                }
                else
                {
                    _communication.UnDeploy();
                }
            }
            catch (RpcException)
            {
                // Clearing the record lets a retry with the same configuration deploy again;
                // OutOfSync stays true because the rethrow skips the reset below.
                _synchronizedSiteConfig = null;
                throw;
            }
            catch (OperationCanceledException ocEx)
            {
                // Cancellation is logged and not rethrown; the record is cleared so the next
                // synchronization deploys again, and OutOfSync is reset below.
                _synchronizedSiteConfig = null;
                Log.Warn(_debugName.CreateCallerLog($"Synchronizing VPN failed. Reason '{ocEx.Message}'."));
            }

            OutOfSync = false;
        }

        public void GatewayDisconnected(List<DisconnectedGateway> disconnectedSites)
        {
            foreach (var site in disconnectedSites)
            {
                // Each site is tried separately, so a cancelled disconnect is logged and the loop
                // moves on; other exceptions end the loop.
                try
                {
                    _communication.Disconnect(site);
                }
                catch (OperationCanceledException ocEx)
                {
                    Log.Warn(_debugName.CreateCallerLog($"Disconnecting VPN failed. Reason '{ocEx.Message}'."));
                }
            }
        }

        private ErrorDelegate NotifyOnCommunicationError()
        {
            return (code, message) =>
            {
                OnError?.Invoke(code, message);
            };
        }

        private void OnCommunicationStatusChanged(VpnDriverCommunicationStatus status)
        {
            // Any status change clears the pause flag before the new state is applied.
            _platformTools.Pause = false;

            switch (status)
            {
                case VpnDriverCommunicationStatus.Disconnected:
                    // After a disconnect the deployed configuration is forgotten, so the next
                    // synchronization redeploys even an unchanged one.
                    _synchronizedSiteConfig = null;
                    Connected = false;
                    break;
                case VpnDriverCommunicationStatus.Connected:
                    Connected = true;
                    break;
            }
        }

        private void OnPauseOrResumeReceived(bool pause)
        {
            _platformTools.Pause = pause;
            // On resume the record is cleared so the next synchronization deploys again; pausing
            // keeps it.
            if (pause is false)
            {
                _synchronizedSiteConfig = null;
            }
        }

        private void NotifyOnNetworkIdleStatusReceived(uint secondsIdle)
        {
            OnNetworkIdleStatus?.Invoke(secondsIdle);
        }

        private void NotifyOnSiteStatusChanged(Sites.Types.Sites sites, string ip4, string ip6)
        {
            Log.Debug(sites.Statuses?.ToArrayString());
            OnSiteStatusChanged?.Invoke(sites, ip4, ip6);

            // Subscribers see the update even when Statuses is null; only the per-site error
            // reporting below needs it.
            if (sites.Statuses == null)
            {
                return;
            }

            // Each site in Disconnected state raises OnControlChannelErrorReceived with its key.
            // For example, three sites with one disconnected raise it once.
            var disconnectedStatuses = sites.Statuses.Where(sitesStatus =>
                sitesStatus.Value.SiteState == SiteState.Disconnected);
            foreach (var disconnectedStatus in disconnectedStatuses)
            {
                OnControlChannelErrorReceived?.Invoke(disconnectedStatus.Key);
            }
        }

        private void NotifyOnControlChannelMessageReceived(string siteId, object message)
        {
            OnControlChannelMessageReceived?.Invoke(siteId, message);
        }

        private void NotifyOnControlChannelErrorReceived(string siteId)
        {
            OnControlChannelErrorReceived?.Invoke(siteId);
        }

        public event ErrorDelegate OnError;
        public event SiteStatusChangedDelegate OnSiteStatusChanged;
        public event ControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        public event ControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;
        public event ConnectionChangedDelegate OnConnectionChanged;
        public event NetworkIdleStatusDelegate OnNetworkIdleStatus;

        private bool _connected;

        public bool Connected
        {
            get => _connected;
            // Every assignment raises OnConnectionChanged, even when the value is unchanged.
            private set
            {
                _connected = value;
                OnConnectionChanged?.Invoke(_connected);
            }
        }

        /// <summary>
        /// True from the start of a deploy or undeploy in SynchronizeSiteConfig until it finishes,
        /// and it stays true if that call throws anything other than cancellation.
        /// </summary>
        public bool OutOfSync { get; private set; }

        private readonly string _debugName;

        private readonly VpnDriverCommunication _communication;
        private readonly IPlatformTools _platformTools;

        public string DriverName => "VPN Driver";

        private SiteConfig _synchronizedSiteConfig;

        public void SendControlChannelMessage(VpnDriverControlChannelMessageContract contract)
            => _communication.SendToMessage(contract);
    }
}
