// Stands in for the controller, the sign-in services and the gateways of the network-access
// product, which can't be had here. It serves the controller's REST API (client API version 4)
// over HTTPS on loopback, with a CA of its own made at first start in its data folder, knows the
// users in users.json beside it, issues RS256 claims and entitlement tokens with its own key and
// signs the client's VPN certificates with its CA. Each site's gateway listens on a port of its own
// (Gateway.cs); POST /admin/push has the gateways push a request to their clients. Its sign-in
// pages (SAML, OIDC) and user certificates are in SignIns.cs.
//
//   controller --data DIR --port N [--gateway-port N] [--api-version N] [--next-ca] [--licenses N]
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ControllerStandIn;

public static class Program
{
    public const string Usage = "controller --data DIR --port N [--gateway-port N] [--api-version N] [--next-ca] [--licenses N]";

    public static async Task<int> Main(string[] args)
    {
        StandIn standIn;
        try
        {
            standIn = await StandIn.StartAsync(args);
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: " + Usage);
            return 2;
        }

        Console.WriteLine($"Controller stand-in on https://localhost:{standIn.Port}/ (API v{standIn.ApiVersion}), " +
                          $"gateways {string.Join(", ", standIn.Gateways.Select(gateway => $"{gateway.Name} on port {gateway.Port}"))}, " +
                          $"data in {standIn.DataDirectory}");
        Console.WriteLine($"CA fingerprint: {standIn.Pki.CaFingerprint}");
        foreach (var provider in standIn.Users.Providers.Keys)
        {
            Console.WriteLine($"Profile link ({provider}): {standIn.ProfileLink(provider)}");
        }
        Console.WriteLine($"Sign-in services on {standIn.IdentityProviderUrl}");
        await standIn.App.WaitForShutdownAsync();
        return 0;
    }
}

public record LoginRequest(string? ProviderName, string? DeviceId, string? Username, string? Password, string? OnBoardingCookie, OtpValue? Otp,
    string? SamlResponse = null, string? IdToken = null, SignedDataValue? SignedData = null);
public record OtpValue(string? Otp, string? State);
public record OtpInitializeRequest(string? UserPassword, string? ProviderId);
public record OtpRequest(string? ClaimSuffix, string? Otp, string? State);
public record EnterPasswordRequest(string? ClaimSuffix, string? Password);
public record PublicKeyRequest(string? PublicKey);
public record PushRequest(string? Method, JsonObject? Params, string? Username);
public record PasswordChange(string? Username, string? Password);

/// <summary>
/// A request's verified claims token and its user.
/// </summary>
public record Session(JsonObject Claims, User User);

public partial class StandIn
{
    private const string AcceptPattern = @"application/vnd\.torlavio\.client-v(\d+)\+json";
    private const int GatewayApiVersion = 1;
    private readonly Jwt _jwt;
    private readonly ConcurrentDictionary<string, bool> _revokedTokenIds = new();
    private readonly JsonObject _policy = [];

    private StandIn(Dictionary<string, string?> options)
    {
        DataDirectory = Path.GetFullPath(options.GetValueOrDefault("data") ?? throw new ArgumentException("--data is needed."));
        Port = int.TryParse(options.GetValueOrDefault("port"), out var port) ? port : throw new ArgumentException("--port needs a port number.");
        ApiVersion = int.Parse(options.GetValueOrDefault("api-version") ?? "4");
        Licenses = int.TryParse(options.GetValueOrDefault("licenses"), out var licenses) ? licenses : null;
        Directory.CreateDirectory(DataDirectory);
        Pki = new Pki(DataDirectory, options.ContainsKey("next-ca"));
        _jwt = new Jwt(Pki.TokenKey);
        Users = UserDirectory.Load(Path.Combine(AppContext.BaseDirectory, "users.json"));
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, Port, listen => listen.UseHttps(Pki.ServerCertificate));
            kestrel.Listen(IPAddress.Loopback, 0);
        });
        App = builder.Build();
        GatewayPort = int.Parse(options.GetValueOrDefault("gateway-port") ?? "0");
        MapEndpoints();
    }

    public WebApplication App { get; }
    public Pki Pki { get; }
    public UserDirectory Users { get; }
    public string DataDirectory { get; }
    public int Port { get; private set; }
    public int GatewayPort { get; }
    public int ApiVersion { get; }
    public List<Gateway> Gateways { get; private set; } = [];

    /// <summary>
    /// The sites, each with one gateway.
    /// </summary>
    public static readonly string[] SiteNames = ["Headquarters", "Branch"];

    public static string GatewayName(string site) => site.ToLowerInvariant() + "-gateway";

    /// <summary>
    /// Port 0 takes a free port. The sites' gateways listen on the gateway port and those after
    /// it, or on free ports when none is given.
    /// </summary>
    public static async Task<StandIn> StartAsync(string[] args)
    {
        var options = new Dictionary<string, string?>();
        for (var i = 0; i < args.Length; i++)
        {
            var name = args[i].StartsWith("--") ? args[i][2..] : throw new ArgumentException($"Unexpected argument '{args[i]}'.");
            options[name] = name == "next-ca" ? null : i + 1 < args.Length ? args[++i] : throw new ArgumentException($"--{name} needs a value.");
        }

        var standIn = new StandIn(options);
        await standIn.App.StartAsync();
        var address = standIn.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        standIn.Port = new Uri(address).Port;
        standIn.Gateways = SiteNames.Select((site, index) => new Gateway(GatewayName(site),
            standIn.GatewayPort == 0 ? 0 : standIn.GatewayPort + index, standIn.Pki, standIn.Users)).ToList();
        return standIn;
    }

    /// <summary>
    /// https://localhost:PORT/ + base64url of the profile's JSON: CA fingerprint (and the next
    /// CA's), identity provider and profile name.
    /// </summary>
    public string ProfileLink(string provider)
    {
        var config = new JsonObject
        {
            ["caFingerprint"] = Pki.CaFingerprint,
            ["identityProviderName"] = provider,
            ["profileName"] = $"Stand-in {provider}"
        };
        if (Pki.NextCa != null)
        {
            config["nextCaFingerprint"] = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Pki.NextCa.RawData));
        }
        return $"https://localhost:{Port}/{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(config.ToJsonString()))}";
    }

    private void MapEndpoints()
    {
        App.Use(async (context, next) =>
        {
            await next();
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
        });

        var api = App.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var match = Regex.Match(context.HttpContext.Request.Headers.Accept.ToString(), AcceptPattern);
            if (match.Success && match.Groups[1].Value == ApiVersion.ToString())
            {
                return await next(context);
            }
            return Results.Json(new
            {
                message = $"Client API version {(match.Success ? match.Groups[1].Value : "?")} is not supported.",
                maxSupportedVersion = ApiVersion,
                minSupportedVersion = ApiVersion
            }, statusCode: 406);
        });

        api.MapGet("/certificate-authority/ca/", () => new { certificate = Pki.Ca.ExportCertificatePem() });
        api.MapGet("/certificate-authority/ca/next", (HttpRequest request) => WithSession(request, _ =>
            Pki.NextCa == null ? Error(404, "No next CA is configured.") : Results.Json(new { certificate = Pki.NextCa.ExportCertificatePem() })));
        api.MapGet("/identity-providers/{name}", (string name, HttpRequest request) => DescribeProvider(name, request));
        api.MapGet("/identity-providers/by-id/{id:guid}", (Guid id, HttpRequest request) =>
            DescribeProvider(Users.Providers.Keys.FirstOrDefault(name => UserDirectory.ProviderId(name) == id), request));

        api.MapPost("/authentication/", Authenticate);
        api.MapGet("/authentication/refresh-token", (HttpRequest request) => WithSession(request, session =>
            Results.Json(new { claimsToken = ClaimsToken(session.User, session.Claims) })));
        api.MapPost("/authentication/on-boarding/otp/initialize/", InitializeOnBoardingOtp);
        api.MapPost("/authentication/on-boarding/otp/", OnBoardWithOtp);
        api.MapPost("/authentication/otp/initialize/", (OtpInitializeRequest body, HttpRequest request) => WithSession(request, session =>
            InitializeOtp(session, body.UserPassword)));
        api.MapGet("/authentication/otp/initialize/", (HttpRequest request) => WithSession(request, session => InitializeOtp(session, null)));
        api.MapPost("/authentication/otp/", (OtpRequest body, HttpRequest request) => WithSession(request, session =>
            Totp.Check(session.User.OtpSecret, body.Otp)
                ? Authenticated(ClaimsToken(session.User, session.Claims, body.ClaimSuffix))
                : Error(401, "The one-time password is not valid.")));
        api.MapPost("/authentication/enter-password", (EnterPasswordRequest body, HttpRequest request) => WithSession(request, session =>
            body.Password == session.User.Password
                ? Authenticated(ClaimsToken(session.User, session.Claims, body.ClaimSuffix))
                : Error(401, "The password is not valid.")));
        api.MapPost("/authentication/logout/", (HttpRequest request) => WithSession(request, session =>
        {
            _revokedTokenIds[(string)session.Claims["tokenId"]!] = true;
            return Results.Json(new { });
        }));

        api.MapGet("/authorization/", (HttpRequest request) => WithSession(request, session => Unlicensed(session) ?? Authorize(session, request)));
        api.MapPost("/certificate-authority/csr/client/", (PublicKeyRequest body, HttpRequest request) => WithSession(request, session =>
            string.IsNullOrEmpty(body.PublicKey)
                ? Error(400, "A public key is needed.")
                : Results.Json(new { certificate = Pki.SignClientCertificate(body.PublicKey, (string)session.Claims["distinguishedName"]!) })));
        api.MapGet("/device-scripts/download", (HttpRequest request) => WithSession(request, _ => DownloadScripts(request.Query["name"])));
        api.MapPost("/logs/{id}", (string id, HttpRequest request) => WithSession(request, _ => StoreLogs(id, request)));
        MapSignIns();
        App.MapMethods("/client-update/{name}", ["GET", "HEAD"], ServeClientUpdate);

        App.MapPost("/admin/push", (PushRequest push) => string.IsNullOrEmpty(push.Method)
            ? Error(400, "A method is needed.")
            : Results.Json(new { pushed = Gateways.Sum(gateway => gateway.Push(push.Method, push.Params ?? [], push.Username)) }));
        // The policy the sign-ins and authorizations carry from now on (README), replaced whole.
        App.MapPost("/admin/policy", (JsonObject policy) =>
        {
            lock (_policy)
            {
                _policy.Clear();
                foreach (var (name, value) in policy)
                {
                    _policy[name] = value?.DeepClone();
                }
            }
            return Results.Json(new { });
        });
        // A password changed elsewhere: the client's stored one is refused from now on.
        App.MapPost("/admin/password", (PasswordChange change) =>
        {
            var index = Users.Users.FindIndex(user => user.Username == change.Username);
            if (index < 0 || string.IsNullOrEmpty(change.Password))
            {
                return Error(400, "A known username and a new password are needed.");
            }
            Users.Users[index] = Users.Users[index] with { Password = change.Password };
            return Results.Json(new { });
        });
    }

    private IResult DescribeProvider(string? name, HttpRequest request)
    {
        if (name == null || !Users.Providers.TryGetValue(name, out var type))
        {
            return Error(404, "No such identity provider.");
        }
        var description = new JsonObject { ["id"] = UserDirectory.ProviderId(name), ["name"] = name, ["type"] = type };
        var signIn = $"{IdentityProviderUrl}{type.ToLowerInvariant()}";
        if (type == "Saml")
        {
            description["redirectUrl"] = $"{signIn}/sign-in?provider={Uri.EscapeDataString(name)}";
        }
        else if (type == "Oidc")
        {
            description["authUrl"] = $"{signIn}/authorize";
            description["tokenUrl"] = $"{signIn}/token";
            description["clientId"] = "client";
            description["scope"] = "openid profile";
        }
        return Results.Json(description);
    }

    /// <summary>
    /// Credentials sign in here; other kinds with what their sign-in gave (SignIns.cs). A user who
    /// must enrol an authenticator gets 412 until the device carries an on-boarding cookie.
    /// </summary>
    private IResult Authenticate(LoginRequest login, HttpContext context)
    {
        if (!Users.Providers.TryGetValue(login.ProviderName ?? "", out var type))
        {
            return Error(404, "No such identity provider.");
        }
        if (type != "Credentials")
        {
            return AuthenticateExternally(login, type, context);
        }

        var user = Users.Find(login.ProviderName, login.Username);
        if (user == null || user.Password != login.Password)
        {
            return Error(401, "Invalid username or password.");
        }
        if ((user.OtpSecret != null || user.Fido2) && !IsOnBoarded(login.OnBoardingCookie, user, login.DeviceId))
        {
            return Results.Json(new
            {
                otpRequired = true,
                otpMessage = user.Fido2 ? "Register a security key to finish signing in." : "Enrol an authenticator app to finish signing in.",
                username = user.Username,
                message = "One-time password on-boarding is required."
            }, statusCode: 412);
        }
        return Authenticated(ClaimsToken(user, null, deviceId: login.DeviceId));
    }

    private IResult InitializeOnBoardingOtp(LoginRequest login)
    {
        var user = Users.Find(login.ProviderName, login.Username);
        if (user == null || user.Password != login.Password)
        {
            return Error(401, "Invalid username or password.");
        }
        if (user.Fido2)
        {
            return Results.Json(new
            {
                type = "Fido2",
                challenge = Base64Url.EncodeToString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)),
                isRegistrationFlow = true
            });
        }
        if (user.OtpSecret == null)
        {
            return Results.Json(new { otpRequired = false, message = "This user has no authenticator to enrol." }, statusCode: 412);
        }
        return Results.Json(new
        {
            type = "Secret",
            secret = user.OtpSecret,
            otpAuthUrl = $"otpauth://totp/Stand-in:{Uri.EscapeDataString(user.Username)}?secret={user.OtpSecret}&issuer=Stand-in",
            inputType = "Numeric"
        });
    }

    /// <summary>
    /// 401 with failureType "Login" when the sign-in itself fails, "Otp" when the code does.
    /// </summary>
    private IResult OnBoardWithOtp(LoginRequest login)
    {
        var user = Users.Find(login.ProviderName, login.Username);
        if (user == null || user.Password != login.Password)
        {
            return Results.Json(new { failureType = "Login", message = "Invalid username or password." }, statusCode: 401);
        }
        if (!Totp.Check(user.OtpSecret, login.Otp?.Otp))
        {
            return Results.Json(new { failureType = "Otp", message = "The one-time password is not valid." }, statusCode: 401);
        }
        return Authenticated(ClaimsToken(user, null, deviceId: login.DeviceId), _jwt.Sign(new JsonObject
        {
            ["onBoarding"] = user.Username, ["provider"] = user.Provider, ["deviceId"] = login.DeviceId,
            ["expires"] = DateTimeOffset.UtcNow.AddDays(90).ToString("O")
        }));
    }

    /// <summary>
    /// A sign-in's answer: the claims token with the device checks, that is the on-demand claims
    /// in DIR/on-demand-claims.json, the checksums of the scripts in DIR/device-scripts/ and a
    /// verified-DNS-names JWT for localhost. That JWT is signed with this stand-in's key, not the
    /// product's, so the client does not trust it and runs no scripts.
    /// </summary>
    private IResult Authenticated(string claimsToken, string? onBoardingCookie = null)
    {
        var claimsFile = Path.Combine(DataDirectory, "on-demand-claims.json");
        var scripts = Path.Combine(DataDirectory, "device-scripts");
        var expiration = DateTime.UtcNow.AddDays(1);
        return Results.Json(WithPolicy(new JsonObject
        {
            ["claimsToken"] = claimsToken,
            ["onBoardingCookie"] = onBoardingCookie,
            ["onDemandClaims"] = File.Exists(claimsFile) ? JsonNode.Parse(File.ReadAllText(claimsFile)) : new JsonArray(),
            ["customScriptChecksums"] = new JsonArray((Directory.Exists(scripts) ? Directory.GetFiles(scripts) : []).Select(path => (JsonNode)new JsonObject
            {
                ["name"] = Path.GetFileName(path), ["filename"] = Path.GetFileName(path),
                ["checksumSha256"] = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(path)))
            }).ToArray()),
            ["verifiedDnsNamesJwts"] = new JsonArray(_jwt.Sign(new JsonObject
            {
                ["expiration"] = expiration.ToString("O"), ["expires"] = expiration.ToString("O"),
                ["names"] = new JsonArray("localhost"), ["hashes"] = new JsonArray()
            }))
        }, "inactivityTimeoutMinutes", "networkInactivityTimeoutEnabled"));
    }

    private bool IsOnBoarded(string? cookie, User user, string? deviceId)
    {
        var content = _jwt.Verify(cookie);
        return content != null && (string?)content["onBoarding"] == user.Username &&
               (string?)content["provider"] == user.Provider && (string?)content["deviceId"] == deviceId;
    }

    /// <summary>
    /// Users with an authenticator have it set up already; the password, when sent, must match.
    /// </summary>
    private IResult InitializeOtp(Session session, string? password)
    {
        if (session.User.OtpSecret == null)
        {
            return Error(404, "This user has no one-time password method.");
        }
        if (password != null && password != session.User.Password)
        {
            return Error(401, "The password is not valid.");
        }
        return Results.Json(new { type = "Initialized", inputType = "Numeric" });
    }

    /// <summary>
    /// A new claims token for the user. It keeps the device and the claims of the token it
    /// replaces, plus the claim suffix a remedy earned.
    /// </summary>
    private string ClaimsToken(User user, JsonObject? previous, string? claimSuffix = null, string? deviceId = null)
    {
        var claims = previous?["claims"]?.AsArray().Select(claim => (string)claim!).ToList() ?? [];
        if (!string.IsNullOrEmpty(claimSuffix) && !claims.Contains(claimSuffix))
        {
            claims.Add(claimSuffix);
        }
        var now = DateTimeOffset.UtcNow;
        return _jwt.Sign(new JsonObject
        {
            ["tokenId"] = Guid.NewGuid().ToString(),
            ["issued"] = now.ToString("O"),
            ["expires"] = now.AddHours(8).ToString("O"),
            ["distinguishedName"] = $"CN={user.Username},OU={user.Provider}",
            ["username"] = user.Username,
            ["identityProvider"] = user.Provider,
            ["deviceId"] = deviceId ?? (string?)previous?["deviceId"],
            ["claims"] = new JsonArray(claims.Select(claim => (JsonNode?)claim).ToArray())
        });
    }

    /// <summary>
    /// Two sites, each with an entitlement token for this claims token and the user's address
    /// there, an app shortcut, and its gateway. Headquarters names its route; Branch routes by
    /// entitlement, its gateway sends the route after the login.
    /// </summary>
    private IResult Authorize(Session session, HttpRequest request)
    {
        Console.WriteLine($"device claims of {session.User.Username}: {DeviceClaims(request)}");
        var now = DateTimeOffset.UtcNow;
        var hostPart = UserDirectory.ProviderId(session.User.Provider + "/" + session.User.Username).ToByteArray();
        var sites = SiteNames.Select((name, index) =>
        {
            var subnet = $"10.{10 + index}";
            var gatewayName = GatewayName(name);
            var entitlementToken = _jwt.Sign(new JsonObject
            {
                ["tokenId"] = Guid.NewGuid().ToString(),
                ["issued"] = now.ToString("O"),
                ["expires"] = now.AddHours(1).ToString("O"),
                ["claimsTokenId"] = (string?)session.Claims["tokenId"],
                ["allocatedIp"] = new JsonObject { ["v4"] = $"{subnet}.{hostPart[0]}.{hostPart[1] % 254 + 1}" },
                ["gatewayIds"] = new JsonArray(UserDirectory.ProviderId(gatewayName).ToString()),
                ["entitlements"] = new JsonArray(new JsonObject
                {
                    ["name"] = $"{name} web servers",
                    ["conditions"] = new JsonArray(),
                    ["actions"] = new JsonArray(new JsonObject
                    {
                        ["type"] = "IpAccess", ["action"] = "ALLOW", ["subtype"] = "tcp_up",
                        ["hosts"] = new JsonArray($"{subnet}.0.0/16"), ["ports"] = new JsonArray("443"), ["types"] = new JsonArray()
                    }),
                    ["appShortcuts"] = new JsonArray(new JsonObject
                    {
                        ["name"] = $"{name} intranet", ["url"] = $"https://{subnet}.0.10/", ["groupName"] = name
                    }),
                    ["policyNames"] = new JsonArray($"{session.User.Provider} users"),
                    ["primarySite"] = name
                })
            });
            return new
            {
                tokenVersion = 2,
                apiVersion = GatewayApiVersion,
                id = UserDirectory.ProviderId("site/" + name),
                name,
                description = $"{name} site of the stand-in",
                vpnProtocol = "tls",
                gateways = new[] { new { name = gatewayName, host = $"localhost:{Gateways[index].Port}", weight = 100 } },
                routing = index == 0
                    ? new { routes = new[] { $"{subnet}.0.0/16" }, entitlementBasedRouting = false, excludedRoutes = Array.Empty<string>() }
                    : new { routes = Array.Empty<string>(), entitlementBasedRouting = true, excludedRoutes = Array.Empty<string>() },
                entitlementToken
            };
        }).ToList();
        var authorization = new JsonObject
        {
            ["sites"] = System.Text.Json.JsonSerializer.SerializeToNode(sites), ["messageOfTheDay"] = session.User.MessageOfTheDay,
            ["clientUpdateUrl"] = ClientUpdateUrl()
        };
        return Results.Json(WithPolicy(authorization, "trustedNetworkCheck", "profileSettings"));
    }

    /// <summary>
    /// The newest file in DIR/client-update/ is the client update, served on the plain-HTTP port.
    /// </summary>
    private string? ClientUpdateUrl()
    {
        var directory = new DirectoryInfo(Path.Combine(DataDirectory, "client-update"));
        var update = directory.Exists ? directory.GetFiles().MaxBy(file => file.LastWriteTimeUtc) : null;
        return update == null ? null : $"{IdentityProviderUrl}client-update/{Uri.EscapeDataString(update.Name)}";
    }

    private IResult ServeClientUpdate(string name)
    {
        var path = Path.Combine(DataDirectory, "client-update", name);
        if (Path.GetFileName(name) != name || !File.Exists(path))
        {
            return Error(404, $"No client update '{name}'.");
        }
        var etag = new Microsoft.Net.Http.Headers.EntityTagHeaderValue($"\"{Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(path)))}\"");
        return Results.File(path, "application/octet-stream", entityTag: etag);
    }

    /// <summary>
    /// The payload of the unsigned device claims token the client sent along, or "none".
    /// </summary>
    private static string DeviceClaims(HttpRequest request)
    {
        var bearer = JsonNode.Parse(Convert.FromBase64String(request.Headers.Authorization.ToString()[7..]));
        var token = (string?)bearer?["untrustedClaimsToken"];
        return token == null ? "none" : Encoding.UTF8.GetString(Base64Url.DecodeFromChars(token.Split('.')[1]));
    }

    /// <summary>
    /// Adds the named parts of the policy the administrator set last.
    /// </summary>
    private JsonObject WithPolicy(JsonObject answer, params string[] names)
    {
        lock (_policy)
        {
            foreach (var name in names.Where(_policy.ContainsKey))
            {
                answer[name] = _policy[name]?.DeepClone();
            }
        }
        return answer;
    }

    private IResult DownloadScripts(IEnumerable<string?> names)
    {
        var directory = Path.Combine(DataDirectory, "device-scripts");
        var scripts = new List<object>();
        foreach (var name in names)
        {
            var path = Path.Combine(directory, name ?? "");
            if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name || !File.Exists(path))
            {
                return Error(404, $"No device script '{name}'.");
            }
            scripts.Add(new { name, filename = name, file = File.ReadAllBytes(path) });
        }
        return Results.Json(new { data = scripts });
    }

    private IResult StoreLogs(string id, HttpRequest request)
    {
        var file = request.HasFormContentType ? request.Form.Files["file"] : null;
        if (file == null)
        {
            return Error(400, "A file is needed.");
        }
        var directory = Path.Combine(DataDirectory, "logs");
        Directory.CreateDirectory(directory);
        var name = string.Join("_", $"{id}-{request.Query["hostname"]}-{DateTime.UtcNow:yyyyMMddHHmmss}.zip".Split(Path.GetInvalidFileNameChars()));
        using (var stream = File.Create(Path.Combine(directory, name)))
        {
            file.CopyTo(stream);
        }
        return Results.Json(new { });
    }

    /// <summary>
    /// 401 unless the bearer carries a claims token this stand-in signed, not expired, not logged
    /// out, of a known user.
    /// </summary>
    private IResult WithSession(HttpRequest request, Func<Session, IResult> handle)
    {
        var header = request.Headers.Authorization.ToString();
        try
        {
            var bearer = header.StartsWith("Bearer ") ? JsonNode.Parse(Convert.FromBase64String(header[7..])) as JsonObject : null;
            var claims = _jwt.Verify((string?)bearer?["claimsToken"]);
            var user = Users.Find((string?)claims?["identityProvider"], (string?)claims?["username"]);
            if (claims == null || user == null || _revokedTokenIds.ContainsKey((string)claims["tokenId"]!))
            {
                return Error(401, "A valid claims token is needed.");
            }
            return handle(new Session(claims, user));
        }
        catch (Exception e) when (e is FormatException or System.Text.Json.JsonException)
        {
            return Error(401, "The authorization header is not valid.");
        }
    }

    private static IResult Error(int status, string message) => Results.Json(new { message }, statusCode: status);
}
