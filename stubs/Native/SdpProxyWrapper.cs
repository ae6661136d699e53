// Stand-in for the native proxy library, which can't be had here. It keeps each proxy's settings,
// routes and DNS entries, hands the tunnels' control frames to the callbacks and serves the PAC
// script; it does not proxy user traffic.
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Shared.Debug;
using Shared.Ssl;

namespace Shared.Proxy;

public static class SdpProxyWrapper
{
	public delegate void VpnCtrlCallback(long id, IntPtr buffer, int length, IntPtr param);

	public delegate void VpnCloseCallback(long id, IntPtr param);

	public delegate void ProxyLogCallback(string? message, int level);

	public delegate void ProxyErrorCallback(string message, IntPtr param);

	public delegate void ProxyPacCallback(string pacUrl);

	private sealed record Route(string Address, string PrefixLength, long GatewayId, bool Excluded);

	/// <summary>
	/// One proxy's settings and state; its members are used under its own lock.
	/// </summary>
	private sealed class Proxy
	{
		public string ListenHost = "localhost";
		public string PacListenHost = "localhost";
		public ushort FirstPort;
		public ushort FirstPacPort;
		public sbyte PortCount = 1;
		public sbyte PacPortCount = 1;
		public ProxyLogCallback? Log;
		public int LogLevel;
		public ProxyErrorCallback? Error;
		public IntPtr ErrorParam;
		public ProxyPacCallback? Pac;
		public string CurrentPacScript = "";
		public string? DefaultProxy;
		public readonly List<string> NoProxy = [];
		public readonly List<string> DnsServers = [];
		public readonly List<string> DnsSearchDomains = [];
		public readonly Dictionary<long, string> Gateways = [];
		public readonly List<Route> Routes = [];
		public long LastGatewayId;
		public readonly CancellationTokenSource Stop = new();

		public void Write(LogLevel level, string message)
		{
			if ((int)level >= LogLevel)
			{
				Log?.Invoke(message, (int)level);
			}
		}
	}

	private static readonly ConcurrentDictionary<IntPtr, Proxy> Proxies = new();
	private static long _lastProxy;

	private static Proxy Get(IntPtr proxy) => Proxies[proxy];

	private static void Change(IntPtr proxy, Action<Proxy> change)
	{
		var state = Get(proxy);
		lock (state)
		{
			change(state);
		}
	}

	public static IntPtr sdp_proxy_new()
	{
		var proxy = (IntPtr)Interlocked.Increment(ref _lastProxy);
		Proxies[proxy] = new Proxy();
		return proxy;
	}

	public static void sdp_proxy_free(IntPtr proxy) => Proxies.TryRemove(proxy, out _);

	/// <summary>
	/// Serves the PAC script on the first free port of the PAC range, reports its URL and blocks
	/// until sdp_proxy_stop; 1 when no port of the range is free.
	/// </summary>
	public static int sdp_proxy_run(IntPtr proxy)
	{
		var state = Get(proxy);
		HttpListener? listener = null;
		string? url = null;
		for (var port = state.FirstPacPort; url == null && port < state.FirstPacPort + state.PacPortCount; port++)
		{
			listener = new HttpListener();
			listener.Prefixes.Add($"http://{state.PacListenHost}:{port}/");
			try
			{
				listener.Start();
				url = $"http://{state.PacListenHost}:{port}/sdp_proxy_pac_{proxy}.pac";
			}
			catch (HttpListenerException)
			{
				listener.Close();
			}
		}
		if (url == null)
		{
			state.Error?.Invoke($"No free PAC port from {state.FirstPacPort} on.", state.ErrorParam);
			return 1;
		}

		state.Write(LogLevel.Info, $"PAC script served on {url}");
		state.Pac?.Invoke(url);
		state.Stop.Token.Register(listener!.Close);
		while (!state.Stop.IsCancellationRequested)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
			{
				break;
			}
			var script = Encoding.UTF8.GetBytes(PacScript(state));
			context.Response.ContentType = "application/x-ns-proxy-autoconfig";
			context.Response.OutputStream.Write(script);
			context.Response.Close();
		}
		listener.Close();
		return 0;
	}

	/// <summary>
	/// The served script: hosts in a site's routes go through this proxy, the no-proxy hosts,
	/// excluded routes and everything else the way the current PAC script says.
	/// </summary>
	private static string PacScript(Proxy state)
	{
		lock (state)
		{
			var script = new StringBuilder("function FindProxyForURL(url, host) {\n");
			foreach (var pattern in state.NoProxy)
			{
				script.Append($"\tif (shExpMatch(host, \"{pattern}\")) return CurrentFindProxyForURL(url, host);\n");
			}
			script.Append("\tvar ip = dnsResolveEx(host);\n");
			foreach (var route in state.Routes.OrderByDescending(route => route.Excluded))
			{
				script.Append($"\tif (ip && isInNetEx(ip, \"{route.Address}/{route.PrefixLength}\")) " +
				              $"return {(route.Excluded ? "CurrentFindProxyForURL(url, host)" : $"\"PROXY {state.ListenHost}:{state.FirstPort}\"")};\n");
			}
			script.Append("\treturn CurrentFindProxyForURL(url, host);\n}\n\n");
			script.Append(state.CurrentPacScript.Contains("FindProxyForURL")
				? state.CurrentPacScript.Replace("FindProxyForURL", "CurrentFindProxyForURL")
				: $"function CurrentFindProxyForURL(url, host) {{\n\treturn \"{(state.DefaultProxy == null ? "DIRECT" : "PROXY " + state.DefaultProxy)}\";\n}}\n");
			return script.ToString();
		}
	}

	public static void sdp_proxy_stop(IntPtr proxy) => Get(proxy).Stop.Cancel();

	/// <summary>
	/// Drops every gateway with its routes.
	/// </summary>
	public static void sdp_proxy_reset(IntPtr proxy) => Change(proxy, state =>
	{
		state.Gateways.Clear();
		state.Routes.Clear();
		state.Write(LogLevel.Info, "Reset: no gateways and routes");
	});

	public static void sdp_proxy_set_listen_host(IntPtr proxy, string host) => Change(proxy, state => state.ListenHost = host);

	public static void sdp_proxy_set_pac_listen_host(IntPtr proxy, string host) => Change(proxy, state => state.PacListenHost = host);

	public static void sdp_proxy_set_listen_port_range(IntPtr proxy, ushort firstPort, sbyte portCount) => Change(proxy, state =>
	{
		state.FirstPort = firstPort;
		state.PortCount = portCount;
	});

	public static void sdp_proxy_set_pac_listen_port_range(IntPtr proxy, ushort firstPort, sbyte portCount) => Change(proxy, state =>
	{
		state.FirstPacPort = firstPort;
		state.PacPortCount = portCount;
	});

	public static void sdp_proxy_set_logcallback(IntPtr proxy, ProxyLogCallback callback, int level) => Change(proxy, state =>
	{
		state.Log = callback;
		state.LogLevel = level;
	});

	public static void sdp_proxy_set_errorcallback(IntPtr proxy, ProxyErrorCallback callback, IntPtr param) => Change(proxy, state =>
	{
		state.Error = callback;
		state.ErrorParam = param;
	});

	public static void sdp_proxy_set_paccallback(IntPtr proxy, ProxyPacCallback callback) => Change(proxy, state => state.Pac = callback);

	public static void sdp_proxy_set_current_pac_script(IntPtr proxy, string script) => Change(proxy, state => state.CurrentPacScript = script);

	public static void sdp_proxy_update_current_pac_script(IntPtr proxy, string script) => Change(proxy, state =>
	{
		state.CurrentPacScript = script;
		state.Write(LogLevel.Info, "Current PAC script replaced");
	});

	public static void sdp_proxy_set_default_proxy(IntPtr proxy, string hostAndPort) => Change(proxy, state => state.DefaultProxy = hostAndPort);

	public static void sdp_proxy_add_noproxy_regexp(IntPtr proxy, string pattern) => Change(proxy, state => state.NoProxy.Add(pattern));

	public static void sdp_proxy_add_dns_server(IntPtr proxy, string server) => Change(proxy, state =>
	{
		state.DnsServers.Add(server);
		state.Write(LogLevel.Info, $"DNS servers: {string.Join(", ", state.DnsServers)}");
	});

	public static void sdp_proxy_add_dns_search_domain(IntPtr proxy, string domain) => Change(proxy, state =>
	{
		state.DnsSearchDomains.Add(domain);
		state.Write(LogLevel.Info, $"DNS search domains: {string.Join(", ", state.DnsSearchDomains)}");
	});

	public static void sdp_proxy_setup_dns_rewriter(IntPtr proxy, string defaultServers, string domainServers) => Change(proxy, state =>
	{
		state.Write(LogLevel.Info, $"DNS rewriter: default servers {defaultServers}; domain servers {domainServers}");
	});

	/// <summary>
	/// Registers the tunnel as a gateway and reads its control frames on a thread of its own:
	/// each one goes to ctrlCallback, and the end of the tunnel to closeCallback, while the
	/// gateway is registered.
	/// </summary>
	public static long sdp_proxy_add_gateway(IntPtr proxy, string name, string ip4, string ip6, uint tunnel, VpnCtrlCallback ctrlCallback, IntPtr ctrlParam,
		VpnCloseCallback closeCallback, IntPtr closeParam)
	{
		var state = Get(proxy);
		long id;
		lock (state)
		{
			id = ++state.LastGatewayId;
			state.Gateways[id] = name;
			state.Write(LogLevel.Info, $"Gateway {id} '{name}' ({ip4} {ip6}) on tunnel {tunnel}");
		}

		bool Registered()
		{
			lock (state)
			{
				return state.Gateways.ContainsKey(id);
			}
		}

		new Thread(() =>
		{
			while (SslWrapper.ReadFrame(tunnel) is { } frame)
			{
				if (frame[0] != 250 || !Registered())
				{
					continue;
				}
				var buffer = Marshal.AllocHGlobal(frame.Length);
				try
				{
					Marshal.Copy(frame, 0, buffer, frame.Length);
					ctrlCallback(id, buffer, frame.Length, ctrlParam);
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
			if (Registered())
			{
				state.Write(LogLevel.Info, $"Gateway {id} '{name}': tunnel closed");
				closeCallback(id, closeParam);
			}
		}) { IsBackground = true, Name = $"sdp_proxy gateway {id}" }.Start();
		return id;
	}

	public static void sdp_proxy_del_gateway(IntPtr proxy, long gatewayId) => Change(proxy, state =>
	{
		state.Gateways.Remove(gatewayId);
		state.Routes.RemoveAll(route => route.GatewayId == gatewayId);
		state.Write(LogLevel.Info, $"Gateway {gatewayId} removed with its routes");
	});

	public static void sdp_proxy_add_route(IntPtr proxy, string address, string prefixLength, long gatewayId) =>
		AddRoute(proxy, new Route(address, prefixLength, gatewayId, false));

	public static void sdp_proxy_del_route(IntPtr proxy, string address, string prefixLength, long gatewayId) =>
		DeleteRoute(proxy, new Route(address, prefixLength, gatewayId, false));

	public static void sdp_proxy_add_excluded_route(IntPtr proxy, string address, string prefixLength, long gatewayId) =>
		AddRoute(proxy, new Route(address, prefixLength, gatewayId, true));

	public static void sdp_proxy_del_excluded_route(IntPtr proxy, string address, string prefixLength, long gatewayId) =>
		DeleteRoute(proxy, new Route(address, prefixLength, gatewayId, true));

	/// <summary>
	/// A route goes to a registered gateway only.
	/// </summary>
	private static void AddRoute(IntPtr proxy, Route route) => Change(proxy, state =>
	{
		if (!state.Gateways.ContainsKey(route.GatewayId))
		{
			state.Error?.Invoke($"Route {route.Address}/{route.PrefixLength}: no gateway {route.GatewayId}.", state.ErrorParam);
			return;
		}
		state.Routes.Add(route);
		state.Write(LogLevel.Info, $"{(route.Excluded ? "Excluded route" : "Route")} {route.Address}/{route.PrefixLength} via gateway {route.GatewayId} added");
	});

	private static void DeleteRoute(IntPtr proxy, Route route) => Change(proxy, state =>
	{
		if (state.Routes.Remove(route))
		{
			state.Write(LogLevel.Info, $"{(route.Excluded ? "Excluded route" : "Route")} {route.Address}/{route.PrefixLength} via gateway {route.GatewayId} removed");
		}
	});
}
