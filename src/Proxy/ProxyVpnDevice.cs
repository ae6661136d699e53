/*
 * Runs a native local HTTP proxy through P/Invoke calls and exposes it as a VPN device. The
 * constructor configures the native proxy from the OS proxy settings and starts its blocking loop
 * on a background thread. Deploy parses a deployment, and Redeploy creates a site object for each
 * deployed site, connects each one on its own thread, and registers connected tunnels and their
 * routes as gateways in the native proxy before setting up DNS and PAC. Native callbacks deliver
 * control packets to sites, reconnect sites whose gateway closed, forward log lines and push PAC
 * URLs into the OS settings. Logout unregisters the sites and then restores or replaces the OS
 * proxy configuration.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Debug;
using Shared.Extensions;
using Shared.Vpn;
using Shared.Utility.Json;

namespace Shared.Proxy
{
	public class ProxyVpnDevice : IVpnDevice
	{
		/// <summary>
		/// Null means nothing is deployed. SetSiteStatus ignores updates while it is null, and
		/// ConnectSite and Redeploy stop early once Logout has cleared it.
		/// </summary>
		private VpnDeployment _vpnDeployment = null;
		public event OnProxySiteStatusChangedDelegate? OnSiteStatusChanged;
		public event OnProxyControlChannelMessageReceivedDelegate? OnControlChannelMessageReceived;
		public event OnProxyControlChannelErrorReceivedDelegate? OnControlChannelErrorReceived;
		private readonly Client.Logic.Components.Sites.Types.Sites _sites = new Client.Logic.Components.Sites.Types.Sites();
		/// <summary>
		/// Maps a site name to the site registered by ConnectSite. Every read and write of this map
		/// locks the map itself, because connect threads, native callbacks and Logout all reach it
		/// concurrently.
		/// </summary>
		private readonly Dictionary<string, VpnProxySite?> _vpnProxySites = new Dictionary<string, VpnProxySite?>();
		/// <summary>
		/// Set while Deploy or Restart is rebuilding the sites. While it is set, the native close
		/// callback does not start a reconnect, so the redeploy alone decides which sites are
		/// connected.
		/// </summary>
		private bool _redeploying = false;
		private readonly object _redeployLock = new object();
		/// <summary>
		/// Handle to the native proxy instance. It is created in the constructor, passed to every
		/// sdp_proxy call and freed only by the finalizer.
		/// </summary>
		private readonly IntPtr _proxyPtr = IntPtr.Zero;
		private readonly Thread _sdpProxyThread = null;
		private static IProxyAutoConfig _proxyAutoConfig = null;
		/// <summary>
		/// The last JSON, p12 and CA accepted by Deploy. Deploy compares new input against them to
		/// skip unchanged deployments, and ConnectSite passes the last two to each site's Connect.
		/// </summary>
		private string _jsonDeployment = null;
		private string _p12 = null;
		private string _ca = null;
		private string _ip4 = null;
		private string _ip6 = null;
		private bool _proxyRunning = false;
		/// <summary>
		/// The PAC script of the OS configuration as read at construction. It is handed to the
		/// native proxy once and never changes afterwards.
		/// </summary>
		private readonly string _currentPacScript = string.Empty;
		/// <summary>
		/// The last policy PAC script pushed to the native proxy. Redeploy pushes a script again
		/// only when it differs from this one, and empties it when the policy has no PAC URL.
		/// </summary>
		private string _enforcePacScript = string.Empty;
		/// <summary>
		/// Cleared by Logout so that ConnectSite retry loops end and ReconnectSite starts no new
		/// threads. Redeploy sets it back to true.
		/// </summary>
		private bool _keepConnecting = true;
		/// <summary>
		/// Number of ConnectSite threads still running. Redeploy's wait loop reads it to know when
		/// no more sites can register.
		/// </summary>
		private int _connectingSites = 0;
		private const string _debugName = "VPN Proxy Device";
		/// <summary>
		/// DNS server handed to the native proxy when plain search domains exist but no default DNS
		/// server was configured.
		/// </summary>
		private const string _dnsPolicyFallbackServer = "169.254.254.169";

		public ProxyVpnDevice(IProxyAutoConfig? proxyAutoConfig = null, string listenHost = "localhost", ushort listenPort = 3128, ushort listenPacScriptPort = 3198, sbyte maxListenPorts = 10)
		{
			// The handle stays allocated, so the native error callback can always resolve it back
			// to this object.
			GCHandle proxyDeviceHandle = GCHandle.Alloc(this); //keep the object alive for the native error callback
			_proxyPtr = SdpProxyWrapper.sdp_proxy_new();
			SdpProxyWrapper.sdp_proxy_set_listen_host(_proxyPtr, listenHost);
			SdpProxyWrapper.sdp_proxy_set_pac_listen_host(_proxyPtr, listenHost);
			// The proxy and its PAC server each get a port range that starts at the given port and
			// spans maxListenPorts ports.
			SdpProxyWrapper.sdp_proxy_set_listen_port_range(_proxyPtr, listenPort, maxListenPorts);
			SdpProxyWrapper.sdp_proxy_set_pac_listen_port_range(_proxyPtr, listenPacScriptPort, maxListenPorts);
			// Passes the current log level, so the native side can drop lines below it before
			// calling ProxyLog.
			SdpProxyWrapper.sdp_proxy_set_logcallback(_proxyPtr, proxyLogCallback, (int)Log.Level);
			SdpProxyWrapper.sdp_proxy_set_errorcallback(_proxyPtr, proxyErrorCallback, GCHandle.ToIntPtr(proxyDeviceHandle));
			SdpProxyWrapper.sdp_proxy_set_paccallback(_proxyPtr, proxyPacCallback);
			_proxyRunning = false;

			// Copy Original Proxy Config
			_proxyAutoConfig = proxyAutoConfig ?? new NullProxyAutoConfig();
			// The OS settings are saved here so Logout can restore them. The object is static, so
			// it is shared by all instances.
			_currentOsProxyConfig = _proxyAutoConfig.GetOsProxyConfig();

			//watch out for loops
			if (_currentOsProxyConfig.AutoConfigUrl.StartsWith("http://" + listenHost + ":") &&
			    _currentOsProxyConfig.AutoConfigUrl.Contains("/sdp_proxy_pac_"))
			{
				_currentOsProxyConfig.AutoConfigUrl = "";
				_currentOsProxyConfig.IsAutoConfigUrlEnabled = false;
				_proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);
			}

			_currentPacScript = _currentOsProxyConfig.GetProxyAutoConfigScript();
			SdpProxyWrapper.sdp_proxy_set_current_pac_script(_proxyPtr, _currentPacScript);

			// The OS HTTP proxy becomes the upstream default only when it is enabled and is the
			// only proxy configured.
			if (_currentOsProxyConfig.HttpProxy.IsEnabled && _currentOsProxyConfig.TotalProxies == 1)
			{
				Log.Info("Setting default proxy to use: " + _currentOsProxyConfig.HttpProxy.Server + ":" +
				         _currentOsProxyConfig.HttpProxy.Port);
				SdpProxyWrapper.sdp_proxy_set_default_proxy(_proxyPtr, _currentOsProxyConfig.HttpProxy.Server + ":" +
				                                                       _currentOsProxyConfig.HttpProxy.Port);
			}

			//wpad bypass hostname and ip4
			if (!string.IsNullOrEmpty(_currentOsProxyConfig.ProxyOverride))
			{
				// Entries are separated by ';'. For example "*.corp;<local>;10.*" adds "*.corp"
				// and "10.*" as no-proxy patterns and skips "<local>".
				var proxiesOverride = _currentOsProxyConfig.ProxyOverride.Split(';');
				foreach (var proxyOverride in proxiesOverride)
				{
					if (proxyOverride == "<local>")
					{
						continue;
					}

					Log.Info("Not using any proxy for hostnames or IPs matching: " + proxyOverride);
					SdpProxyWrapper.sdp_proxy_add_noproxy_regexp(_proxyPtr, proxyOverride);
				}
			}

			Log.Info("Running Evsatix Sdp Proxy");
			// sdp_proxy_run blocks for as long as the proxy runs, so it gets its own background
			// thread, which does not keep the process alive.
			_sdpProxyThread = new Thread(SdpProxyLoop) { IsBackground = true };
			_sdpProxyThread.Start();
		}

		/// <summary>
		/// The finalizer stops the loop only while SdpProxyLoop reports it as running. It then
		/// waits for that thread to end before freeing the native handle, so the loop never runs on
		/// freed memory.
		/// </summary>
		~ProxyVpnDevice() //this runs in a different thread
		{
			if (_proxyRunning && _proxyPtr != IntPtr.Zero)
			{
				Log.Info("Stopping SdpProxy Loop Thread.");
				SdpProxyWrapper.sdp_proxy_stop(_proxyPtr);
				Log.Info("Waiting for SdpProxy loop thread to stop.");
				_sdpProxyThread.Join();
				SdpProxyWrapper.sdp_proxy_free(_proxyPtr);
				Log.Info("SdpProxy loop thread stopped.");
			}
		}

		/// <summary>
		/// The callbacks are kept in static readonly fields so the delegates handed to native code
		/// stay reachable, and the garbage collector cannot collect them while native code still
		/// holds their function pointers.
		/// </summary>
		private static readonly SdpProxyWrapper.VpnCtrlCallback vpnCtrlCallback =
			VpnProxySiteHandlerControlPacket;

		private static readonly SdpProxyWrapper.VpnCloseCallback vpnCloseCallback = VpnProxySiteClose;
		private static readonly SdpProxyWrapper.ProxyLogCallback proxyLogCallback = ProxyLog;
		private static readonly SdpProxyWrapper.ProxyErrorCallback proxyErrorCallback = ProxyError;
		private static readonly SdpProxyWrapper.ProxyPacCallback proxyPacCallback = ProxyPacUpdated;

		public string Ip6
		{
			get { return _ip6; }
		}

		public string Ip4
		{
			get { return _ip4; }
		}

		public bool IsRedeploying => _redeploying;

		public void Connect()
		{
		}

		/// <summary>
		/// param is the GCHandle to the site that ConnectSite allocated when it registered the
		/// gateway. The native buffer is copied into a managed array of len bytes before the site
		/// handles it.
		/// </summary>
		protected static void VpnProxySiteHandlerControlPacket(long id, IntPtr buf, int len, IntPtr param)
		{
			GCHandle handle = GCHandle.FromIntPtr(param);
			VpnProxySite site = (VpnProxySite)handle.Target;

			Log.Debug($"Vpn Control Packet Received on site: '{site.Name}' ControlPacketLen: {len}");
			byte[] packet = new byte[len];
			Marshal.Copy(buf, packet, 0, len);
			site.HandleControlPacket(packet, len, true);
		}

		/// <summary>
		/// param is the GCHandle to the device, also allocated in ConnectSite. A close that comes
		/// during a redeploy, or for an id no longer in the map, is ignored. Otherwise the site is
		/// reported Down and reconnected, which ReconnectSite skips after a Logout.
		/// </summary>
		protected static void VpnProxySiteClose(long id, IntPtr param)
		{
			if (param != IntPtr.Zero)
			{
				GCHandle handle = GCHandle.FromIntPtr(param);
				ProxyVpnDevice dev = (ProxyVpnDevice)handle.Target;

				VpnProxySite? site = dev.GetProxySiteByVpnId(id);
				if (!dev.IsRedeploying && site != null)
				{
					Log.Info("Vpn Site '" + site.Name + "' closed. Reconnecting.");
					dev.SetSiteStatus(site.Name, "", "", "", VpnSiteStatus.Down, VpnErrorCode.None);
					dev.ReconnectSite(site);
				}
			}
		}

		protected static void ProxyError(string message, IntPtr param)
		{
			Log.Error(_debugName.CreateCallerLog("Error: " + message));
		}

		/// <summary>
		/// The native level is cast straight to LogLevel, so its numbering must match. Any value
		/// outside the known cases is logged as a warning together with the message.
		/// </summary>
		protected static void ProxyLog(string? message, int level)
		{
			//This function must match the logging levels with the Log.LogLevel and sdp_proxy_log_level enum
			//Any changes to log levels must be done there.
			switch ((LogLevel)level)
			{
				case LogLevel.Debug:
					Log.Debug(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Dump:
					Log.Dump(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Error:
					Log.Error(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Fatal:
					Log.Fatal(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Info:
					Log.Info(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Trace:
					Log.Trace(_debugName.CreateCallerLog(message ?? ""));
					break;
				case LogLevel.Warn:
					Log.Warn(_debugName.CreateCallerLog(message ?? ""));
					break;

				default:
					Log.Warn(_debugName.CreateCallerLog("Invalid Log Level. Message: " + message));
					break;
			}
		}

		/// <summary>
		/// Called by native code when it publishes a PAC URL, and by Redeploy to replay the last
		/// one. The URL is always stored, but the OS settings are written only while updates are
		/// not held back, so a URL that arrives during a redeploy is applied once DNS setup is
		/// done.
		/// </summary>
		protected static void ProxyPacUpdated(string pacurl)
		{
			if (!string.IsNullOrEmpty(pacurl))
			{
				_currentPacUrl = pacurl;
				if (!_proxyPacUpdateDisabled)
				{
					Log.Info("Updating per-user proxy settings to PAC Url: " + pacurl);
					var proxyConfig = new OsProxyConfig
					{
						AutoConfigUrl = pacurl,
						IsAutoConfigUrlEnabled = true
					};
					_proxyAutoConfig.SetOsProxyConfig(proxyConfig);
				}
			}
		}

		/// <summary>
		/// Linear search by the native gateway id. Returns null when no registered site has that
		/// id.
		/// </summary>
		public VpnProxySite? GetProxySiteByVpnId(long id)
		{
			//agent stop and talks concurrently => eventual modification of sites => iteration crash => guard empty return
			lock (_vpnProxySites)
			{
				foreach (var pair in _vpnProxySites)
				{
					if (pair.Value.ProxySiteId == id)
					{
						return pair.Value;
					}
				}
			}

			return null;
		}

		public bool WritePacket(byte[] pkt, int len)
		{
			Log.Info("WritePacket: Do Nothing");
			return true;
		}

		/// <summary>
		/// The converted entries are merged into the status table, and the event is raised while
		/// the _sites lock is still held. Handlers therefore run under that lock and always see a
		/// consistent table.
		/// </summary>
		public void SetSiteStatus(string site, string gatewayId, string gatewayHost, string gatewayIp, VpnSiteStatus status, VpnErrorCode vpnErrorCode, string? natMode = null)
		{
			if (_vpnDeployment == null)
			{
				return;
			}

			Log.Info($"Update Site Status '{site}' - Status: {status}");
			lock (_sites)
			{
				foreach (var entry in SiteConfigToDeploy.ConvertToSiteStatus(site, gatewayId, gatewayHost, gatewayIp, status, vpnErrorCode, natMode))
				{
					_sites.Statuses[entry.Key] = entry.Value;
				}

				OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
			}
		}

		/// <summary>
		/// Null arguments are ignored. An identical JSON/p12/ca triple, or a deployment equal to
		/// the current one, returns before anything is reset. Redeploy runs on the calling thread
		/// and blocks until a site registers or no site is still connecting.
		/// </summary>
		public void Deploy(string deploymentJson, string p12, string ca)
		{
			if (deploymentJson == null || p12 == null || ca == null)
			{
				Log.Warn("Got bad deployment " + deploymentJson + " * " + ca);
				return;
			}

			// Same raw inputs as the active deployment, so nothing needs to change.
			if (_vpnDeployment != null && deploymentJson == _jsonDeployment && p12 == _p12 && ca == _ca)
			{
				//same deployment or same values
				return;
			}

			// A different JSON text can still parse to an equal deployment, for example when only
			// formatting differs. Such a deployment is also skipped.
			var newDeployment = Serializer.ToObject<VpnDeployment>(deploymentJson);
			if (newDeployment.Equals(_vpnDeployment))
			{
				//same deployment and Sites
				return;
			}

			// Setting the flag before the fields are swapped keeps native close callbacks from
			// reconnecting the old sites while Redeploy replaces them.
			lock (_redeployLock)
			{
				_redeploying = true;
			}

			try
			{
				_p12 = p12;
				_ca = ca;
				_jsonDeployment = deploymentJson;
				_vpnDeployment = newDeployment;

				Redeploy(true);
			}
			finally
			{
				lock (_redeployLock)
				{
					_redeploying = false;
				}
			}
		}

		public void SendToServer(VpnDriverControlChannelMessageContract contract)
		{
			// Only the logged copy is masked. The value of each claimsToken, entitlementToken or
			// untrustedClaimsToken becomes "*", while the site is sent the unmasked message
			// serialized on its own.
			var msgCensored = Regex.Replace(
				Serializer.ToJson(contract), 
				"\"(claimsToken|entitlementToken|untrustedClaimsToken)\"[^\"]*\"[^\"]*\"", 
				"\"$1\":\"*\""
			);

			//site guard
			bool siteSentOk = false;
			// Locks the site dictionary, which Logout locks too, so a send and a logout do not
			// overlap. A site not registered by ConnectSite, or gone, is not sent to.
			lock (_vpnProxySites)
			{
				var site = _vpnProxySites.GetValueOrDefault(contract.SiteId);
			
				Log.Debug("SendToServer / " + contract.SiteId + " : " + msgCensored);
				siteSentOk = site?.SendTo(Serializer.ToJson(contract.Message)) == true;
			}

			//proper control channel error notify
			if (!siteSentOk)
			{
				// Raised when no site with this id is registered, or when the site's SendTo
				// returns false.
				OnControlChannelErrorReceived?.Invoke(contract.SiteId);
			}
		}

		public void SendTo(string site, string msg)
		{
			Log.Debug("SendTo reply " + msg);
			// The reply is parsed into a generic JsonNode, because handlers receive it without a
			// typed contract.
			var msgJson = Serializer.ToObject<JsonNode>(msg); //due to generic contract
			OnControlChannelMessageReceived?.Invoke(site, msgJson);
		}

		public void Restart()
		{
			Log.Info("Restarting connection with all sites");
			// The check and the set happen under one lock, so only one restart can pass at a time.
			// A restart requested while any redeploy is running returns at once.
			lock (_redeployLock)
			{
				if (_redeploying)
				{
					return;
				}

				_redeploying = true;
			}

			Thread thread = new Thread(() =>
			{
				try
				{
					// With undeploy false, Logout only writes its log lines. The actual teardown
					// happens in Redeploy, which resets the native proxy and closes the registered
					// tunnels.
					Logout(false);
					//Wait 1 seconds to ensure stuff gets closed and cleared.
					Thread.Sleep(1000);
					// Passing false keeps the existing status entries instead of rebuilding them.
					Redeploy(false);
				}
				finally
				{
					lock (_redeployLock)
					{
						_redeploying = false;
					}
				}
			});
			thread.Start(); //non blocking
		}

		public void Logout(bool undeploy = true)
		{
			Log.Info($"Logout undeploy={undeploy}");
			// Credentials and addresses are cleared first. ConnectSite then aborts when it sees no
			// deployment, and clearing _keepConnecting ends running retry loops.
			if (undeploy && _vpnDeployment != null)
			{
				var oldDeployment = _vpnDeployment;
				_vpnDeployment = null;
				_p12 = null;
				_ca = null;
				_jsonDeployment = null;
				_ip4 = null;
				_ip6 = null;

				_keepConnecting = false;
				
				lock (oldDeployment?.Sites)
				lock (_vpnProxySites)
				{
					Log.Debug("Sites Logout");
					foreach (var site in oldDeployment?.Sites ?? new List<VpnSite>())
					{
					    if (_vpnProxySites.ContainsKey(site.Name))
					    {
							VpnProxySite vpnProxySite = _vpnProxySites[site.Name];
					        if (vpnProxySite != null)
							{
								Log.Info("Unregistering site '" + site.Name + "' from SdpProxy");
								// The gateway is removed from the native proxy before the site
								// logs out and closes its tunnel. The 500 ms pause sits between
								// the two steps.
								SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, vpnProxySite.ProxySiteId);
								Thread.Sleep(500);
								vpnProxySite.Logout();
								vpnProxySite.CloseTunnel();
							}
					    }
					}
				}

				// All statuses are published as disconnected before the table is emptied, so
				// listeners see the sites go down.
				MarkAllSitesDown();
				//each site should be unregistered above, let's clear the array
				lock (_sites)
				{
					_sites.Statuses.Clear();
					lock (_vpnProxySites)
					{
						_vpnProxySites.Clear();
					}
				}
				
				// A policy can ask for its PAC URL to stay in effect after logout. Without that
				// request, the OS settings saved at construction are restored.
				if (oldDeployment.ProxyAutoConfigUrlPersist && !string.IsNullOrEmpty(oldDeployment.ProxyAutoConfigUrl))
				{
					Log.Info(
						"Leaving policy enforced settings to Proxy Auto Config Url: '"
						+ oldDeployment.ProxyAutoConfigUrl + "'");
					var proxyConfig = new OsProxyConfig
					{
						IsAutoConfigUrlEnabled = true,
						AutoConfigUrl = oldDeployment.ProxyAutoConfigUrl
					};
					_proxyAutoConfig.SetOsProxyConfig(proxyConfig);
				}
				else
				{
					Log.Info("Restoring OS Proxy Settings.");
					_proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);
				}
			}

			Log.Info("Logout finished");
		}

		/// <summary>
		/// Clears the host, IP and NAT mode of every entry, marks it "disconnected" with no error
		/// code, and publishes the table.
		/// </summary>
		private void MarkAllSitesDown()
		{
			//wipe all routes
			lock (_sites)
			{
				foreach (var siteConfigToDeploy in _sites.Statuses)
				{
					siteConfigToDeploy.Value.Host = null;
					siteConfigToDeploy.Value.Ip = null;
					siteConfigToDeploy.Value.NatMode = null;
					siteConfigToDeploy.Value.Status = "disconnected";
					siteConfigToDeploy.Value.VpnErrorCode = VpnErrorCode.None;
				}

				OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
			}
		}

		/// <summary>
		/// newSites true replaces the status table with one empty entry for each deployed site.
		/// Restart passes false so the current entries are kept.
		/// </summary>
		private void Redeploy(bool newSites = true)
		{
			if (_vpnDeployment == null)
			{
				Log.Warn("Deploy nothing");
				return;
			}

			lock (_sites)
			{
				if (newSites)
				{
					_sites.Statuses.Clear();
					foreach (var site in _vpnDeployment.Sites)
					{
						_sites.Statuses[site.Name] = new SiteStatus();
					}
				}
			}

			Log.Info($"Deploying {_vpnDeployment.Sites.Count} sites");
			string? ip4 = null;
			string? ip6 = null;
			_keepConnecting = true;

			// The native proxy is reset only when sites are already registered, which drops their
			// gateways and routes; their tunnels are closed.
			if (_vpnProxySites.Count > 0)
			{
				SdpProxyWrapper.sdp_proxy_reset(_proxyPtr);
				lock (_vpnProxySites)
				{
					foreach (var oldSite in _vpnProxySites.Values)
					{
						oldSite?.Logout();
						oldSite?.CloseTunnel(false);
					}

					_vpnProxySites.Clear();
				}
			}


			foreach (var vpnSite in _vpnDeployment.Sites)
			{
				if (ip4 == null)
				{
					ip4 = vpnSite.Ip4;
				}

				if (ip6 == null)
				{
					ip6 = vpnSite.Ip6;
				}

				Log.Info($"Site '{vpnSite.Name}' Dynamic routes: {vpnSite.EntitlementBasedRouting}");

				var vpnProxySite = new VpnProxySite(vpnSite, this);

				// Each site connects on its own background thread, so this loop does not wait for
				// any connection.
				ReconnectSite(vpnProxySite);

				_ip4 = ip4;
				_ip6 = ip6;
			}

			Log.Info("Allocated IPv4: " + _ip4 + " IPv6: " + _ip6);

			//locks thread
			//delay to wait until sites are deployed in proxy
			bool empty = true;
			// PAC pushes from the native callback are held back while DNS is configured. This loop
			// polls every 500 ms and moves on once ConnectSite has registered at least one site, or
			// once no ConnectSite is left running.
			_proxyPacUpdateDisabled = true;
			// Example: with two sites still connecting, the loop keeps polling until one of them
			// registers, even if the other keeps retrying. If every ConnectSite ends without
			// registering a site, the loop also ends.
			do
			{
				lock (_vpnProxySites)
				{
					empty = _vpnProxySites.Count == 0;
				}

				Thread.Sleep(500);
			} while (empty && _connectingSites > 0);

			// Logout may have run during the wait. In that case there is nothing left to
			// configure.
			if (_vpnDeployment == null)
			{
				return;
			}

			//reset to default the route
			//dns servers are handled by the proxy
			var containsSpecialDomain = false;
			var containsADomain = false;
			var dnsDefaultServers = new List<string>();
			var dnsDomainServers = new List<string>();
			// Only IPv4 entries, meaning those without ':', become default DNS servers, and only
			// when an IPv4 address was allocated.
			foreach (var dnsServer in _vpnDeployment.DnsServers ?? [])
			{
				if (dnsServer.IndexOf(':') == -1 && _ip4 != null)
				{
					SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, dnsServer);
					dnsDefaultServers.Add(dnsServer);
					Log.Info("Default DNS Server: " + dnsServer);
				}
			}
			
			foreach (var searchDomain in _vpnDeployment.SearchDomains ?? [])
			{
			    var server = string.Empty;
			    var domain = searchDomain;
				if (domain.StartsWith("dns.server."))
				{
					containsSpecialDomain = true;
					int startSearchDomainIndex;
					//special search domain
					//expecting dns.server.server.ip.x.x.domain eg dns.server.10.10.10.10.foo.demo.evsatix.net
					//or ipv6 dns.server.ipv6:addr::domain eg dns.server.ipv6:fd12::1.foo.demo.evsatix.net
					startSearchDomainIndex = 11;
					var firstColon = domain.IndexOf(':', startSearchDomainIndex);
					if (firstColon == -1)
					{
						var dotCount = 0;
						var dotIndex = startSearchDomainIndex;
						while (dotCount < 4 && (dotIndex = domain.IndexOf('.', dotIndex + 1)) != -1)
						{
							dotCount++;
						}

						domain = searchDomain.Substring(dotIndex + 1);
						server = searchDomain.Substring(startSearchDomainIndex, dotIndex - startSearchDomainIndex);
						// The full search domain is kept, not only the server, because this list
						// is what the DNS rewriter receives.
						dnsDomainServers.Add(searchDomain);
					}
					else
					{
						//ipv6 dns.server.ipv6:addr::domain eg dns.server.ipv6:fd12::1.foo.demo.evsatix.net
						var firstDot = domain.IndexOf('.', startSearchDomainIndex);
						if (firstDot != -1)
						{
							domain = searchDomain.Substring(firstDot + 1);
							server = searchDomain.Substring(startSearchDomainIndex, firstDot - startSearchDomainIndex);
							dnsDomainServers.Add(searchDomain);
						}
						else
						{
							domain = string.Empty;
							Log.Warn("Invalid DNS Search Domain: " + searchDomain);
						}
					}
				}

				// A special domain named "default" adds its server as a default DNS server, and
				// one named "nxdomain" is skipped. Every other domain, with or without a server,
				// is added to the proxy as a search domain.
				if (domain != string.Empty)
				{
					if (domain == "default" && server != string.Empty)
					{
						Log.Info("Found special DNS domain .default");
						Log.Info("Default DNS Server: " + server);
						SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, server);
						dnsDefaultServers.Add(server);
					}
					else if (domain == "nxdomain" && server != string.Empty)
					{
						Log.Info("Skipping special DNS domain .nxdomain");
					}
					else
					{
						containsADomain = true;
						SdpProxyWrapper.sdp_proxy_add_dns_search_domain(_proxyPtr, domain);
						if (server != string.Empty)
						{
							Log.Info("DNS Server " + server + " will be used for Domain: " + domain);
						}
						else
						{
							Log.Info("DNS Domain " + domain + " added");
						}
					}
				}
			}

			// The fallback server is used only when at least one search domain was added, no
			// default server exists and IPv4 is available.
			if (dnsDefaultServers.Count == 0 & containsADomain && _ip4 != null)
			{
				Log.Info("No default DNS Server configured. Using fallback DNS Server: " + _dnsPolicyFallbackServer);
				SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, _dnsPolicyFallbackServer);
				dnsDefaultServers.Add(_dnsPolicyFallbackServer);
			}

			var defaultList = string.Join(",", dnsDefaultServers);
			var domainList = string.Join(",", dnsDomainServers);
			// The rewriter is set up only when at least one "dns.server." entry was present.
			if (containsSpecialDomain)
			{
				SdpProxyWrapper.sdp_proxy_setup_dns_rewriter(_proxyPtr, defaultList, domainList);
			}

			//update proxy per user settings
			_proxyPacUpdateDisabled = false;
			// Replays the PAC URL last published by the native proxy, which may have arrived while
			// updates were held back. An empty URL is ignored.
			ProxyPacUpdated(_currentPacUrl);

			if (!string.IsNullOrEmpty(_vpnDeployment.ProxyAutoConfigUrl))
			{
				Log.Info("Using Proxy Auto Config URL from policy: " + _vpnDeployment.ProxyAutoConfigUrl);
				var policyProxyConfig = new OsProxyConfig
				{
					IsAutoConfigUrlEnabled = true,
					AutoConfigUrl = _vpnDeployment.ProxyAutoConfigUrl
				};
				// The script is fetched from the policy URL and pushed to the native proxy only
				// when its content changed since the last push.
				var pacfile = policyProxyConfig.GetProxyAutoConfigScript();
				Log.Debug("Pac File Content " + pacfile);
				if (_enforcePacScript != pacfile)
				{
					SdpProxyWrapper.sdp_proxy_update_current_pac_script(_proxyPtr, pacfile);
					_enforcePacScript = pacfile;
				}
			}
			else
			{
				_enforcePacScript = string.Empty;
			}
		}

		public void ReconnectSite(VpnProxySite site)
		{
			if (!_keepConnecting)
			{
				return;
			}

			// An id of -1 means the site is not registered in the native proxy. A registered site
			// is first removed there, and its tunnel is closed before it reconnects.
			if (site.ProxySiteId != -1)
			{
				SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, site.ProxySiteId);
				//wait so packets are free to go to proxy again
				Thread.Sleep(500);
				site.ProxySiteId = -1;
				//just to reconnect all dynamic routes that are removed by sdp_proxy_del_gateway
				site.CloseTunnel();
				Log.Info("Reconnecting to Site: '" + site.Name + "'");
			}

			// The counter is raised before the thread starts, so Redeploy's wait loop cannot miss
			// a site that has not started yet. It is lowered after ConnectSite returns, whether or
			// not the site connected.
			Interlocked.Increment(ref _connectingSites);
			var thread = new Thread(() => { ConnectSite(site); Interlocked.Decrement(ref _connectingSites); });
			thread.IsBackground = true;
			thread.Start();
			Thread.Sleep(50); //give dll time to spawn
		}

		private void ConnectSite(VpnProxySite site)
		{
			if (_vpnDeployment == null)
			{
				Log.Info("Deployment had been aborted. Aborting connection to site " + site.Name);
				return;
			}

			//retry forever, blocking => don't deploy non isolated sites
			while (_keepConnecting)
			{
				//Don't retry on bad certificate
				var errorCode = site.Connect(_p12, _ca); //blocking
				if (errorCode == VpnErrorCode.None && site.Tunnel != 0)
				{
					Log.Info("Site '" + site.Name + "' connected. Registering in SdpProxy");
					// The site handle comes back as param in the control-packet callback, and the
					// device handle in the close callback.
					GCHandle handle = GCHandle.Alloc(site);
					GCHandle devhandle = GCHandle.Alloc(this);
					site.ProxySiteId = SdpProxyWrapper.sdp_proxy_add_gateway(_proxyPtr,
						site.Name ?? "",
						site.Ip4 ?? "",
						site.Ip6 ?? "",
						site.Tunnel,
						vpnCtrlCallback,
						GCHandle.ToIntPtr(handle),
						vpnCloseCallback,
						GCHandle.ToIntPtr(devhandle)
					);

					Log.Info("Site '" + site.Name + "' registered in SdpProxy");
					lock (_vpnProxySites)
					{
						// Registering by name replaces any earlier entry for the same site.
						_vpnProxySites[site.Name] = site;
					}

					Log.Info("Registering routes for '" + site.Name + "'");
					foreach (var route in site.Routes)
					{
						var routeParts = route.Split('/');
						if ((routeParts[0].IndexOf(':') == -1 && site.Ip4 != null)
						    || (routeParts[0].IndexOf(':') != -1 && site.Ip6 != null))
						{
							AddSiteRoute(site.ProxySiteId, route);
							Log.Debug("Site '" + site.Name + "' Static route: " + route);
						}
					}

					foreach (var route in site.ExcludedRoutes)
					{
						var routeParts = route.Split('/');
						if ((routeParts[0].IndexOf(':') == -1 && site.Ip4 != null)
						    || (routeParts[0].IndexOf(':') != -1 && site.Ip6 != null))
						{
							AddSiteExcludedRoute(site.ProxySiteId, route);
							Log.Debug("Site '" + site.Name + "' Excluded route: " + route);
						}
					}

					foreach (var route in site.DynamicRoutes)
					{
						var routeParts = route.Split('/');
						if ((routeParts[0].IndexOf(':') == -1 && site.Ip4 != null)
						    || (routeParts[0].IndexOf(':') != -1 && site.Ip6 != null))
						{
							AddSiteRoute(site.ProxySiteId, route);
							Log.Debug("Site '" + site.Name + "' Dynamic route: " + route);
						}
					}

					break;
				}
				else if (errorCode == VpnErrorCode.BadClientCertificate
				         || errorCode == VpnErrorCode.BadServerCertificate
				         || errorCode == VpnErrorCode.BadCACertificate
				         || errorCode == VpnErrorCode.ServerNameError
				         || errorCode == VpnErrorCode.CrlMissing
				         || errorCode == VpnErrorCode.CrlCertRevoked
				        )
				{
					Log.Warn("Unrecoverable SSL Error while connecting with site. Aborting site connection");
					break;
				}
				else
				{
					Thread.Sleep(2000);
				}
			}
		}

		public void AddSiteRoute(long siteId, string routeIp4)
		{
			if (_proxyPtr != IntPtr.Zero)
			{
				var parts = routeIp4.Split('/');
				Log.Debug($"Adding route {routeIp4} through site {siteId}");
				SdpProxyWrapper.sdp_proxy_add_route(_proxyPtr, parts[0], parts[1], siteId);
			}
		}

		public void AddSiteExcludedRoute(long siteId, string routeIp4)
		{
			if (_proxyPtr != IntPtr.Zero)
			{
				var parts = routeIp4.Split('/');
				Log.Debug($"Adding Excluded route {routeIp4} through site {siteId}");
				SdpProxyWrapper.sdp_proxy_add_excluded_route(_proxyPtr, parts[0], parts[1], siteId);
			}
		}

		public void RemoveSiteRoute(long siteId, string routeIp4)
		{
			if (_proxyPtr != IntPtr.Zero)
			{
				var parts = routeIp4.Split('/');
				Log.Debug($"Removing route {routeIp4} from site {siteId}");
				SdpProxyWrapper.sdp_proxy_del_route(_proxyPtr, parts[0], parts[1], siteId);
			}
		}

		public void RemoveSiteExcludedRoute(long siteId, string routeIp4)
		{
			if (_proxyPtr != IntPtr.Zero)
			{
				var parts = routeIp4.Split('/');
				Log.Debug($"Removing Excluded route {routeIp4} from site {siteId}");
				SdpProxyWrapper.sdp_proxy_del_excluded_route(_proxyPtr, parts[0], parts[1], siteId);
			}
		}

		/// <summary>
		/// These fields are static and therefore shared by every instance. This lets the static
		/// ProxyPacUpdated callback reach them, but a newly constructed device overwrites them.
		/// </summary>
		private static OsProxyConfig _currentOsProxyConfig = null;
		private static string _currentPacUrl = string.Empty;
		private static bool _proxyPacUpdateDisabled = false;

		/// <summary>
		/// Marks the proxy as running before sdp_proxy_run blocks on this thread. The flag is
		/// cleared only when the loop returns with 0, while a nonzero result throws on this
		/// background thread.
		/// </summary>
		private void SdpProxyLoop()
		{
			_proxyRunning = true;
			if (_proxyPtr != IntPtr.Zero)
			{
				if (SdpProxyWrapper.sdp_proxy_run(_proxyPtr) != 0)
				{
					throw new ApplicationException("SdpProxy Aborted!");
				}
			}

			_proxyRunning = false;
		}
	}
}
