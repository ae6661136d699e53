// Part of the VPN driver stand-in (see Program.cs): the TLS tunnel of one deployed site.
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DriverStandIn;

/// <summary>
/// Keeps a TLS connection to one of the site's gateways, heaviest first and the next one after a
/// failure, every 2 s until closed. A gateway certificate that fails the deployed CA stops the
/// retries until the site is deployed anew. The state goes into Status in the shape of the client's SiteStatus.
/// </summary>
public class SiteTunnel
{
    // VpnErrorCode values the client reads from "error-code".
    private const int BadClientCertificate = 2;
    private const int BadServerCertificate = 3;
    private const int BadCACertificate = 4;
    private const int ServerNameError = 5;

    private readonly string _siteJson;
    private readonly string _p12;
    private readonly string _ca;
    private readonly List<(string Id, string Address)> _gateways;
    private readonly DriverLink _link;
    private readonly CancellationTokenSource _closed = new();
    private volatile Stream? _stream;
    private volatile ControlFrameStream? _frames;

    public SiteTunnel(string siteId, JsonElement site, string p12, string ca, DriverLink link)
    {
        SiteId = siteId;
        _siteJson = site.GetRawText();
        _p12 = p12;
        _ca = ca;
        _link = link;
        Ip4 = site.TryGetProperty("ip4", out var ip4) ? ip4.GetString() : null;
        Ip6 = site.TryGetProperty("ip6", out var ip6) ? ip6.GetString() : null;
        _gateways = site.GetProperty("gateways").EnumerateArray()
            .OrderByDescending(gateway => gateway.GetProperty("weight").GetInt32())
            .Select(gateway => (gateway.GetProperty("id").GetString()!, gateway.GetProperty("address").GetString()!))
            .ToList();
        _ = Task.Run(RunAsync);
    }

    public string SiteId { get; }
    public string? Ip4 { get; }
    public string? Ip6 { get; }
    public JsonObject Status { get; private set; } = new();

    public bool IsDeployedAs(JsonElement site, string p12, string ca) => site.GetRawText() == _siteJson && p12 == _p12 && ca == _ca;

    public void Close()
    {
        _closed.Cancel();
        _stream?.Dispose();
    }

    public void Reconnect() => _stream?.Dispose();

    public async Task<bool> SendAsync(string json)
    {
        try
        {
            await (_frames ?? throw new IOException("No tunnel.")).WriteJsonAsync(json);
            return true;
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            Console.WriteLine($"site {SiteId}: send failed: {e.Message}");
            return false;
        }
    }

    private async Task RunAsync()
    {
        for (var attempt = 0; !_closed.IsCancellationRequested; attempt++)
        {
            var gateway = _gateways[attempt % _gateways.Count];
            var errorCode = await ServeAsync(gateway.Id, gateway.Address);
            if (errorCode is >= BadServerCertificate and <= ServerNameError)
            {
                return;
            }
            await Task.Delay(2000, _closed.Token).ContinueWith(_ => { });
        }
    }

    /// <summary>
    /// One connection to the gateway, until it ends; the VpnErrorCode it ended with.
    /// </summary>
    private async Task<int> ServeAsync(string gatewayId, string address)
    {
        var uri = new Uri("tls://" + address);
        var host = uri.DnsSafeHost;
        var failure = 0;
        var refused = false;
        try
        {
            var certificate = LoadClientCertificate(ref failure);
            var authorities = LoadAuthorities(ref failure);
            var tcp = new TcpClient();
            await tcp.ConnectAsync(host, uri.Port < 0 ? 443 : uri.Port, _closed.Token);
            var ip = ((System.Net.IPEndPoint)tcp.Client.RemoteEndPoint!).Address.ToString();
            var tls = new SslStream(tcp.GetStream(), false);
            _stream = tls;
            await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
            {
                TargetHost = host,
                LocalCertificateSelectionCallback = (_, _, _, _, _) => certificate,
                RemoteCertificateValidationCallback = (_, serverCertificate, _, errors) =>
                {
                    failure = CheckServer(serverCertificate, errors, authorities);
                    return failure == 0;
                }
            }, _closed.Token);
            // Until READY comes, an end of the connection is the gateway refusing the client certificate.
            refused = true;
            var frames = new ControlFrameStream(tls);
            SetStatus("connected", gatewayId, host, ip, null, 0);
            while (await frames.ReadAsync() is { } frame)
            {
                switch (frame.Subtype)
                {
                    case ControlFrameStream.Ready:
                        refused = false;
                        _frames = frames;
                        SetStatus("up", gatewayId, host, ip, null, 0);
                        break;
                    case ControlFrameStream.Ping:
                        await frames.WriteAsync(ControlFrameStream.Pong, frame.Payload);
                        break;
                    case ControlFrameStream.JsonRpc:
                        await _link.RelayAsync(SiteId, frame.Json!);
                        break;
                }
            }
            return refused
                ? Disconnected(gatewayId, "The gateway refused the client certificate.", BadClientCertificate)
                : Disconnected(gatewayId, "The gateway closed the connection.", 0);
        }
        catch (Exception e) when (e is IOException or SocketException or AuthenticationException or CryptographicException
                                      or InvalidDataException or JsonException or ObjectDisposedException or OperationCanceledException)
        {
            // A TLS alert with the gateway certificate accepted is the gateway refusing ours.
            var alert = e is AuthenticationException || e.InnerException is AuthenticationException;
            return Disconnected(gatewayId, e.Message, (alert || refused) && failure == 0 ? BadClientCertificate : failure);
        }
        finally
        {
            _frames = null;
            _stream?.Dispose();
            _stream = null;
        }
    }

    private X509Certificate2 LoadClientCertificate(ref int failure)
    {
        failure = BadClientCertificate;
        var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(_p12), null);
        failure = 0;
        return certificate;
    }

    private X509Certificate2Collection LoadAuthorities(ref int failure)
    {
        failure = BadCACertificate;
        var authorities = new X509Certificate2Collection();
        authorities.ImportFromPem(_ca);
        if (authorities.Count == 0)
        {
            throw new CryptographicException("The deployed CA holds no certificate.");
        }
        failure = 0;
        return authorities;
    }

    /// <summary>
    /// The gateway's certificate must be issued for the host and chain to the deployed CA.
    /// </summary>
    private static int CheckServer(X509Certificate? serverCertificate, SslPolicyErrors errors, X509Certificate2Collection authorities)
    {
        if (serverCertificate == null)
        {
            return BadServerCertificate;
        }
        if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
        {
            return ServerNameError;
        }
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.AddRange(authorities);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(X509CertificateLoader.LoadCertificate(serverCertificate.GetRawCertData())) ? 0 : BadServerCertificate;
    }

    private int Disconnected(string gatewayId, string error, int errorCode)
    {
        if (!_closed.IsCancellationRequested)
        {
            SetStatus("disconnected", gatewayId, null, null, error, errorCode);
        }
        return errorCode;
    }

    private void SetStatus(string status, string gatewayId, string? host, string? ip, string? error, int errorCode)
    {
        Console.WriteLine($"site {SiteId}: {status} {gatewayId} {error}");
        Status = new JsonObject
        {
            ["status"] = status,
            ["gateway-name"] = gatewayId,
            ["host"] = host,
            ["ip"] = ip,
            ["error"] = error,
            ["error-code"] = errorCode
        };
        _link.SendStatus();
    }
}
