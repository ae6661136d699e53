// Stands in for the VPN driver process of the network-access product, which can't be had here.
// It listens on a Unix socket for the client's driver link (newline-delimited JSON-RPC, as
// src/Client/Logic/Components/VpnDriver/VpnDriverCommunication.cs and VpnDriverRpcService.cs speak
// it). On "deploy" it opens a TLS connection to a gateway of each deployed site with the deployed
// client PKCS#12 and CA, reports each site's state with "status", and relays "send-to" messages
// as JSON-RPC control frames to the gateway and the gateway's back. It builds no TUN device and
// sets no routes.
//
//   driver --socket PATH
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using StreamJsonRpc;

namespace DriverStandIn;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var index = Array.IndexOf(args, "--socket");
        if (index < 0 || index + 1 >= args.Length)
        {
            Console.Error.WriteLine("usage: driver --socket PATH");
            return 2;
        }

        using var listener = Listen(args[index + 1]);
        Console.WriteLine($"Driver stand-in on {args[index + 1]}");
        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Cancel();
        };
        await ServeAsync(listener, stop.Token);
        return 0;
    }

    public static Socket Listen(string socketPath)
    {
        File.Delete(socketPath);
        var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(socketPath));
        listener.Listen();
        return listener;
    }

    /// <summary>
    /// Each client connection is a driver link of its own; its tunnels close with it.
    /// </summary>
    public static async Task ServeAsync(Socket listener, CancellationToken stop)
    {
        var links = new List<Task>();
        try
        {
            while (true)
            {
                var socket = await listener.AcceptAsync(stop);
                links.Add(Task.Run(() => DriverLink.RunAsync(new NetworkStream(socket, ownsSocket: true), stop)));
            }
        }
        catch (OperationCanceledException)
        {
            await Task.WhenAll(links);
        }
    }
}

/// <summary>
/// The JSON-RPC target of one client connection and the tunnels of the sites it deployed.
/// </summary>
public class DriverLink
{
    private readonly Dictionary<string, SiteTunnel> _tunnels = new();
    private JsonRpc _rpc = null!;
    private Task _statusSent = Task.CompletedTask;

    public static async Task RunAsync(Stream stream, CancellationToken stop)
    {
        var link = new DriverLink();
        using var rpc = new JsonRpc(new NewLineDelimitedMessageHandler(stream, stream, new SystemTextJsonFormatter()), link);
        link._rpc = rpc;
        rpc.StartListening();
        Console.WriteLine("Client connected.");
        await Task.WhenAny(rpc.Completion, Task.Delay(Timeout.Infinite, stop));
        link.Undeploy();
        Console.WriteLine("Client gone.");
    }

    [JsonRpcMethod("hello")]
    public void Hello() => Console.WriteLine("hello");

    [JsonRpcMethod("setloglevel")]
    public int SetLogLevel(string level)
    {
        Console.WriteLine($"Log level {level}.");
        return 0;
    }

    /// <summary>
    /// Sites whose configuration, certificate and CA are unchanged keep their tunnel; the others
    /// are opened anew, and sites no longer deployed are closed.
    /// </summary>
    [JsonRpcMethod("deploy", UseSingleObjectParameterDeserialization = true)]
    public void Deploy(JsonElement config)
    {
        var p12 = config.GetProperty("clientp12").GetString() ?? "";
        var ca = config.GetProperty("cacert").GetString() ?? "";
        var sites = config.GetProperty("sites").EnumerateArray().ToDictionary(site => site.GetProperty("id").GetString()!);
        Console.WriteLine($"deploy: {string.Join(", ", sites.Keys)}");
        lock (_tunnels)
        {
            foreach (var (id, tunnel) in _tunnels.ToList())
            {
                if (!sites.TryGetValue(id, out var site) || !tunnel.IsDeployedAs(site, p12, ca))
                {
                    tunnel.Close();
                    _tunnels.Remove(id);
                }
            }
            foreach (var (id, site) in sites.Where(site => !_tunnels.ContainsKey(site.Key)))
            {
                _tunnels[id] = new SiteTunnel(id, site, p12, ca, this);
            }
        }
        SendStatus();
    }

    [JsonRpcMethod("undeploy")]
    public void Undeploy()
    {
        Console.WriteLine("undeploy");
        lock (_tunnels)
        {
            foreach (var tunnel in _tunnels.Values)
            {
                tunnel.Close();
            }
            _tunnels.Clear();
        }
        SendStatus();
    }

    /// <summary>
    /// The client gave up on the site's gateway: its tunnel is opened anew.
    /// </summary>
    [JsonRpcMethod("disconnect", UseSingleObjectParameterDeserialization = true)]
    public void Disconnect(JsonElement gateway)
    {
        var siteId = gateway.GetProperty("site-id").GetString()!;
        Console.WriteLine($"disconnect: {siteId} {gateway.GetProperty("gw-id")}");
        Find(siteId)?.Reconnect();
    }

    [JsonRpcMethod("send-to", UseSingleObjectParameterDeserialization = true)]
    public async Task SendToAsync(JsonElement message)
    {
        var siteId = message.GetProperty("site-id").GetString()!;
        var tunnel = Find(siteId);
        if (tunnel == null || !await tunnel.SendAsync(message.GetProperty("message").GetRawText()))
        {
            await _rpc.NotifyAsync("send-to-error", "staticid", siteId);
        }
    }

    [JsonRpcMethod("log-extra-info")]
    public int LogExtraInfo()
    {
        lock (_tunnels)
        {
            foreach (var tunnel in _tunnels.Values)
            {
                Console.WriteLine($"site {tunnel.SiteId}: {tunnel.Status.ToJsonString()}");
            }
        }
        return 0;
    }

    /// <summary>
    /// "status" with every deployed site; the addresses are those of the first site that has them.
    /// </summary>
    public void SendStatus()
    {
        var sites = new JsonObject();
        string? ip4 = null, ip6 = null;
        lock (_tunnels)
        {
            foreach (var tunnel in _tunnels.Values.Where(tunnel => tunnel.Status.Count > 0))
            {
                sites[tunnel.SiteId] = tunnel.Status.DeepClone();
                ip4 ??= tunnel.Ip4;
                ip6 ??= tunnel.Ip6;
            }
            // Sent in the order taken, so that an older state never arrives last.
            Console.WriteLine($"status: {sites.ToJsonString()}");
            _statusSent = NotifyStatusAfterAsync(_statusSent, sites, ip4, ip6);
        }
    }

    private async Task NotifyStatusAfterAsync(Task previous, JsonObject sites, string? ip4, string? ip6)
    {
        await Task.WhenAny(previous);
        await _rpc.NotifyAsync("status", "staticid", sites, ip4, ip6);
    }

    public Task RelayAsync(string siteId, string json) =>
        _rpc.NotifyWithParameterObjectAsync("send-to", new JsonObject
        {
            ["id"] = "staticid",
            ["site-id"] = siteId,
            ["message"] = JsonNode.Parse(json)
        });

    private SiteTunnel? Find(string siteId)
    {
        lock (_tunnels)
        {
            return _tunnels.GetValueOrDefault(siteId);
        }
    }
}
