// Part of the controller stand-in (see Program.cs): the sites' gateways. Each listens with TLS on
// a port of its own, takes only clients whose certificate the stand-in's CA signed, and speaks
// the control-frame protocol (READY, PING/PONG, JSON-RPC frames, ROUTES after a login;
// ../Driver/ControlFrames.cs). It checks the tokens of "login" and "update-tokens" and answers the
// gateway error codes, and it pushes requests to its connected clients on the admin call.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using DriverStandIn;

namespace ControllerStandIn;

public class Gateway
{
    // The error codes of the client's ControlChannelClient.
    private const int NoSession = 0;
    private const int ClaimsTokenInvalid = 3;
    private const int EntitlementTokenInvalid = 4;
    private const int ClaimsTokenExpired = 5;
    private const int EntitlementTokenExpired = 6;
    private const int EntitlementTokenRevoked = 7;
    private const int UntrustedClaimsTokenInvalid = 9;

    private readonly Pki _pki;
    private readonly Jwt _jwt;
    private readonly UserDirectory _users;
    private readonly TcpListener _listener;
    private readonly ConcurrentDictionary<Connection, bool> _connections = new();

    public Gateway(string name, int port, Pki pki, UserDirectory users)
    {
        Name = name;
        _pki = pki;
        _jwt = new Jwt(pki.TokenKey);
        _users = users;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync();
    }

    public string Name { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// Sends the request to every client logged in here (as the user, when one is named); each
    /// push is a JSON-RPC request, and the client's answer is logged. Claims-token notices without
    /// an "id" name the client's claims token.
    /// </summary>
    public int Push(string method, JsonObject parameters, string? username)
    {
        var count = 0;
        foreach (var connection in _connections.Keys.Where(connection => connection.Username != null && (username == null || connection.Username == username)))
        {
            var sent = (JsonObject)parameters.DeepClone();
            if (method is "token-renewal-notification" or "token-revocation" && !sent.ContainsKey("id"))
            {
                sent["id"] = connection.ClaimsTokenId;
            }
            _ = connection.RequestAsync(method, sent);
            if (method == "session-removed")
            {
                connection.Username = null;
            }
            count++;
        }
        return count;
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        var connection = new Connection(this);
        try
        {
            await using var tls = new SslStream(client.GetStream(), false);
            await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = _pki.ServerCertificate,
                ClientCertificateRequired = true,
                RemoteCertificateValidationCallback = (_, certificate, _, _) => certificate != null && IsSignedByCa(certificate)
            });
            Console.WriteLine($"gateway {Name}: {tls.RemoteCertificate!.Subject} connected");
            connection.Frames = new ControlFrameStream(tls);
            _connections[connection] = true;
            await connection.Frames.WriteAsync(ControlFrameStream.Ready, Array.Empty<byte>());
            using var pings = new Timer(_ => _ = connection.Frames.WriteAsync(ControlFrameStream.Ping, BitConverter.GetBytes(Environment.TickCount)),
                null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
            while (await connection.Frames.ReadAsync() is { } frame)
            {
                if (frame.Json != null)
                {
                    await connection.HandleAsync(frame.Json);
                }
            }
        }
        catch (Exception e) when (e is IOException or System.Security.Authentication.AuthenticationException or InvalidDataException or JsonException)
        {
            Console.WriteLine($"gateway {Name}: {e.Message}");
        }
        finally
        {
            _connections.TryRemove(connection, out _);
            client.Dispose();
            Console.WriteLine($"gateway {Name}: {connection.Username ?? "client"} gone");
        }
    }

    private bool IsSignedByCa(X509Certificate certificate)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(_pki.Ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(X509CertificateLoader.LoadCertificate(certificate.GetRawCertData()));
    }

    /// <summary>
    /// The error code for a token that this stand-in did not sign, or that has expired; null for a
    /// good one, whose content is given out.
    /// </summary>
    private int? Check(string? token, int invalid, int expired, out JsonObject? content)
    {
        content = _jwt.Verify(token);
        if (content != null)
        {
            return null;
        }
        var parts = token?.Split('.');
        try
        {
            return parts is { Length: 3 } && _pki.TokenKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]),
                Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? expired : invalid;
        }
        catch (FormatException)
        {
            return invalid;
        }
    }

    /// <summary>
    /// The client's own device claims: an unsigned JWT whose body is a JSON object.
    /// </summary>
    private static bool IsDeviceClaimsToken(string token)
    {
        var parts = token.Split('.');
        try
        {
            return parts.Length == 3 && JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) is JsonObject;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// One client's control channel and the session its login opened.
    /// </summary>
    private class Connection(Gateway gateway)
    {
        private int _nextId;
        private byte[] _routes = [];

        public ControlFrameStream Frames { get; set; } = null!;
        public string? Username { get; set; }
        public string? ClaimsTokenId { get; private set; }
        private User? User { get; set; }

        public Task RequestAsync(string method, JsonObject parameters)
        {
            Console.WriteLine($"gateway {gateway.Name}: push {method} to {Username}");
            return Frames.WriteJsonAsync(new JsonObject
            {
                ["jsonrpc"] = "2.0", ["id"] = Interlocked.Increment(ref _nextId), ["method"] = method, ["params"] = parameters
            }.ToJsonString());
        }

        public async Task HandleAsync(string json)
        {
            var message = JsonNode.Parse(json) as JsonObject ?? throw new InvalidDataException("A JSON-RPC message is an object.");
            var method = (string?)message["method"];
            if (method == null)
            {
                Console.WriteLine($"gateway {gateway.Name}: {Username} answered {json}");
                return;
            }

            var parameters = message["params"] as JsonObject ?? new JsonObject();
            var (code, error) = method switch
            {
                "login" => Login(parameters, true),
                "update-tokens" => Username == null ? (NoSession, "No session.") : Login(parameters, false),
                "unreachable-sites" => Username == null ? (NoSession, "No session.") : (null, null),
                _ => (-32601, $"Method '{method}' not found.")
            };
            Console.WriteLine($"gateway {gateway.Name}: {method} from {Username ?? "client"} -> {(code == null ? "ok" : $"{code} {error}")}");
            if (message["id"] is { } id)
            {
                var response = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id.DeepClone() };
                response[code == null ? "result" : "error"] = code == null ? true : new JsonObject { ["code"] = code, ["message"] = error };
                await Frames.WriteJsonAsync(response.ToJsonString());
            }
            if (method == "login" && code == null)
            {
                await Frames.WriteAsync(ControlFrameStream.Routes, _routes);
            }
        }

        /// <summary>
        /// The ROUTES payload for the hosts the entitlement token's actions allow: uncompressed,
        /// then per route the address family (4 or 6), the prefix length and the address.
        /// </summary>
        private static byte[] RoutesFrame(JsonObject entitlement)
        {
            var routes = new List<byte> { 0 };
            foreach (var host in entitlement["entitlements"]?.AsArray().SelectMany(e => e!["actions"]!.AsArray())
                         .SelectMany(action => action!["hosts"]?.AsArray() ?? []) ?? [])
            {
                if (IPNetwork.TryParse((string?)host, out var network))
                {
                    var address = network.BaseAddress.GetAddressBytes();
                    routes.Add((byte)(address.Length == 4 ? 4 : 6));
                    routes.Add((byte)network.PrefixLength);
                    routes.AddRange(address);
                }
            }
            return routes.ToArray();
        }

        /// <summary>
        /// A login needs the claims and the entitlement token; an update checks those it is sent.
        /// </summary>
        private (int?, string?) Login(JsonObject parameters, bool login)
        {
            var claimsToken = (string?)parameters["claimsToken"];
            var entitlementToken = (string?)parameters["entitlementToken"];
            var deviceClaimsToken = (string?)parameters["untrustedClaimsToken"];
            var user = User;
            string? claimsTokenId = ClaimsTokenId;
            JsonObject? entitlement = null;

            if (claimsToken != null || login)
            {
                if (gateway.Check(claimsToken, ClaimsTokenInvalid, ClaimsTokenExpired, out var claims) is { } code)
                {
                    return (code, "The claims token is not valid.");
                }
                user = gateway._users.Find((string?)claims!["identityProvider"], (string?)claims["username"]);
                if (user == null)
                {
                    return (ClaimsTokenInvalid, "The claims token names no known user.");
                }
                claimsTokenId = (string?)claims["tokenId"];
            }

            if (entitlementToken != null || login)
            {
                if (gateway.Check(entitlementToken, EntitlementTokenInvalid, EntitlementTokenExpired, out entitlement) is { } code)
                {
                    return (code, "The entitlement token is not valid.");
                }
                var gatewayId = UserDirectory.ProviderId(gateway.Name).ToString();
                if (entitlement!["gatewayIds"]?.AsArray().All(id => (string?)id != gatewayId) ?? true)
                {
                    return (EntitlementTokenInvalid, $"The entitlement token is not for gateway '{gateway.Name}'.");
                }
                if (user!.RefuseEntitlement)
                {
                    return (EntitlementTokenRevoked, $"The entitlement of '{user.Username}' is revoked.");
                }
            }

            if (deviceClaimsToken != null && !IsDeviceClaimsToken(deviceClaimsToken))
            {
                return (UntrustedClaimsTokenInvalid, "The device claims token is not valid.");
            }

            if (login)
            {
                _routes = RoutesFrame(entitlement!);
            }
            User = user;
            Username = user!.Username;
            ClaimsTokenId = claimsTokenId;
            return (null, null);
        }
    }
}
