// Part of the controller stand-in (see Program.cs): the sign-in services, served on a plain-HTTP
// loopback port of their own as an identity provider's host would be. A SAML sign-in page
// that posts a SAMLResponse for the user to the client's local listener; an OpenID Connect
// provider (authorize page, token endpoint: code flow with PKCE, ID token, refresh token); user
// certificates issued by the CA for certificate sign-in. The controller's /authentication/
// accepts what each of them gives.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace ControllerStandIn;

public record SignedDataValue(string? Data, string? Signature, string? Certificate);
public record UserCertificateRequest(string? Username, string? Pin);

public partial class StandIn
{
    /// <summary>
    /// Where the client's SamlService listens for the SAMLResponse.
    /// </summary>
    public const string SamlClientListener = "http://localhost:29001/saml";

    private static readonly XNamespace Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
    private static readonly XNamespace Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";

    private readonly ConcurrentDictionary<string, (User User, DateTimeOffset Expires)> _samlAssertions = new();
    private readonly ConcurrentDictionary<string, (User User, string ClientId, string RedirectUri, string Challenge, DateTimeOffset Expires)> _oidcCodes = new();
    private readonly ConcurrentDictionary<string, (User User, string ClientId)> _refreshTokens = new();

    private readonly ConcurrentDictionary<string, bool> _licensedUsers = new();

    /// <summary>
    /// The sign-in services' own address (http://127.0.0.1:PORT/), beside the controller's HTTPS.
    /// </summary>
    public string IdentityProviderUrl => App.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features
        .Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http:")) + "/";

    /// <summary>
    /// How many users may be authorized; unlimited when not given.
    /// </summary>
    public int? Licenses { get; }

    /// <summary>
    /// 402 for a user beyond the licenses.
    /// </summary>
    private IResult? Unlicensed(Session session)
    {
        var user = session.User.Provider + "/" + session.User.Username;
        lock (_licensedUsers)
        {
            if (Licenses == null || _licensedUsers.ContainsKey(user) || _licensedUsers.Count < Licenses)
            {
                _licensedUsers[user] = true;
                return null;
            }
        }
        return Error(402, "The user license limit has been reached.");
    }

    private void MapSignIns()
    {
        App.MapGet("/saml/sign-in", (string? provider) => SignInPage("/saml/sign-in", new() { ["provider"] = provider }, null));
        App.MapPost("/saml/sign-in", SamlSignIn);
        App.MapGet("/oidc/authorize", (HttpRequest request) =>
            SignInPage("/oidc/authorize", request.Query.ToDictionary(q => q.Key, q => (string?)q.Value.ToString()), null));
        App.MapPost("/oidc/authorize", OidcAuthorize);
        App.MapPost("/oidc/token", OidcToken);
        App.MapPost("/admin/user-certificate", IssueUserCertificate);
    }

    private static IResult SignInPage(string action, Dictionary<string, string?> hidden, string? error)
    {
        var fields = string.Concat(hidden.Where(h => h.Key is not ("username" or "password"))
            .Select(h => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(h.Key)}\" value=\"{WebUtility.HtmlEncode(h.Value)}\">"));
        var message = error == null ? "" : $"<p class=\"error\">{WebUtility.HtmlEncode(error)}</p>";
        return Results.Content($"<!DOCTYPE html><html><head><title>Sign in</title></head><body>{message}" +
                               $"<form method=\"post\" action=\"{action}\">{fields}" +
                               "<input name=\"username\"><input name=\"password\" type=\"password\"><button>Sign in</button>" +
                               "</form></body></html>", "text/html", statusCode: error == null ? 200 : 401);
    }

    private User? CheckPassword(IFormCollection form, string type, string? provider = null)
    {
        var user = Users.Users.FirstOrDefault(u => u.Username == form["username"] && (provider == null || u.Provider == provider) &&
                                                   Users.Providers.GetValueOrDefault(u.Provider) == type);
        return user != null && user.Password == form["password"] ? user : null;
    }

    /// <summary>
    /// The SAMLResponse is a one-time assertion about the user, good for five minutes; the page
    /// posts it to the client's listener at once.
    /// </summary>
    private IResult SamlSignIn(HttpRequest request)
    {
        var form = request.Form;
        var user = CheckPassword(form, "Saml", form["provider"]);
        if (user == null)
        {
            return SignInPage("/saml/sign-in", form.ToDictionary(f => f.Key, f => (string?)f.Value.ToString()), "Invalid username or password.");
        }

        var id = "_" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        var now = DateTimeOffset.UtcNow;
        _samlAssertions[id] = (user, now.AddMinutes(5));
        var response = new XElement(Protocol + "Response", new XAttribute("ID", id), new XAttribute("IssueInstant", now.ToString("O")),
            new XElement(Assertion + "Issuer", $"{IdentityProviderUrl}saml"),
            new XElement(Assertion + "Assertion", new XAttribute("ID", id),
                new XElement(Assertion + "Subject", new XElement(Assertion + "NameID", user.Username)),
                new XElement(Assertion + "Conditions", new XAttribute("NotOnOrAfter", now.AddMinutes(5).ToString("O")))));
        var samlResponse = Convert.ToBase64String(Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting)));
        return Results.Content("<!DOCTYPE html><html><body onload=\"document.forms[0].submit()\">" +
                               $"<form method=\"post\" action=\"{SamlClientListener}\">" +
                               $"<input type=\"hidden\" name=\"SAMLResponse\" value=\"{samlResponse}\"><button>Continue</button>" +
                               "</form></body></html>", "text/html");
    }

    private IResult OidcAuthorize(HttpRequest request)
    {
        var form = request.Form;
        var user = CheckPassword(form, "Oidc");
        if (user == null)
        {
            return SignInPage("/oidc/authorize", form.ToDictionary(f => f.Key, f => (string?)f.Value.ToString()), "Invalid username or password.");
        }
        if (form["response_type"] != "code" || form["code_challenge_method"] != "S256" || string.IsNullOrEmpty(form["code_challenge"]) ||
            !Uri.TryCreate(form["redirect_uri"], UriKind.Absolute, out var redirect))
        {
            return Results.BadRequest(new { error = "invalid_request" });
        }

        var code = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
        _oidcCodes[code] = (user, form["client_id"].ToString(), redirect.ToString(), form["code_challenge"].ToString(), DateTimeOffset.UtcNow.AddMinutes(2));
        return Results.Redirect($"{redirect}{(redirect.Query.Length > 0 ? "&" : "?")}code={Uri.EscapeDataString(code)}" +
                                $"&state={Uri.EscapeDataString(form["state"].ToString())}");
    }

    /// <summary>
    /// The code is good once, for two minutes, for the client and redirect it was given to, with the
    /// verifier whose S256 is its challenge. A refresh token signs the same user in again.
    /// </summary>
    private IResult OidcToken(HttpRequest request)
    {
        var form = request.Form;
        User user;
        string clientId = form["client_id"].ToString();
        switch (form["grant_type"].ToString())
        {
            case "authorization_code" when _oidcCodes.TryRemove(form["code"].ToString(), out var issued):
                var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
                if (issued.Expires < DateTimeOffset.UtcNow || issued.ClientId != clientId || issued.RedirectUri != form["redirect_uri"] ||
                    issued.Challenge != challenge)
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }
                user = issued.User;
                break;
            case "refresh_token" when _refreshTokens.TryGetValue(form["refresh_token"].ToString(), out var refresh) && refresh.ClientId == clientId:
                user = refresh.User;
                break;
            default:
                return Results.BadRequest(new { error = "invalid_grant" });
        }

        var refreshToken = form["refresh_token"].ToString();
        if (string.IsNullOrEmpty(refreshToken))
        {
            refreshToken = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
            _refreshTokens[refreshToken] = (user, clientId);
        }
        var now = DateTimeOffset.UtcNow;
        var idToken = _jwt.Sign(new JsonObject
        {
            ["iss"] = $"{IdentityProviderUrl}oidc", ["sub"] = user.Username, ["aud"] = clientId,
            ["preferred_username"] = user.Username, ["provider"] = user.Provider,
            ["iat"] = now.ToUnixTimeSeconds(), ["exp"] = now.AddMinutes(10).ToUnixTimeSeconds(), ["expires"] = now.AddMinutes(10).ToString("O")
        });
        return Results.Json(new
        {
            id_token = idToken, access_token = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32)), refresh_token = refreshToken,
            token_type = "Bearer", expires_in = 600
        });
    }

    /// <summary>
    /// A PKCS#12 with the user's certificate from the CA (readable without the PIN) and its key
    /// (locked by the PIN).
    /// </summary>
    private IResult IssueUserCertificate(UserCertificateRequest body)
    {
        var user = Users.Users.FirstOrDefault(u => u.Username == body.Username && Users.Providers.GetValueOrDefault(u.Provider) == "Certificate");
        if (user == null || string.IsNullOrEmpty(body.Pin))
        {
            return Error(400, "A certificate user and a PIN are needed.");
        }

        using var key = RSA.Create(2048);
        using var certificate = X509Certificate2.CreateFromPem(Pki.SignClientCertificate(key.ExportSubjectPublicKeyInfoPem(),
            $"CN={user.Username},OU={user.Provider}"));
        var certificates = new Pkcs12SafeContents();
        certificates.AddCertificate(certificate);
        var keys = new Pkcs12SafeContents();
        var encryption = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100_000);
        keys.AddShroudedKey(key, body.Pin, encryption);
        var builder = new Pkcs12Builder();
        builder.AddSafeContentsUnencrypted(certificates);
        builder.AddSafeContentsUnencrypted(keys);
        builder.SealWithMac(body.Pin, HashAlgorithmName.SHA256, 100_000);
        return Results.File(builder.Encode(), "application/x-pkcs12", $"{user.Username}.p12");
    }

    /// <summary>
    /// 303 to the provider's sign-in while the request carries nothing from it; 401 when what it
    /// carries does not prove a user of this provider.
    /// </summary>
    private IResult AuthenticateExternally(LoginRequest login, string type, HttpContext context)
    {
        if ((type == "Saml" && login.SamlResponse == null) || (type == "Oidc" && login.IdToken == null))
        {
            context.Response.Headers.Location = $"{IdentityProviderUrl}{type.ToLowerInvariant()}/sign-in";
            return Results.StatusCode(303);
        }

        var user = type switch
        {
            "Saml" => SamlUser(login.SamlResponse!),
            "Oidc" => Users.Find((string?)_jwt.Verify(login.IdToken)?["provider"], (string?)_jwt.Verify(login.IdToken)?["preferred_username"]),
            "Certificate" => CertificateUser(login),
            _ => null
        };
        if (user == null || user.Provider != login.ProviderName)
        {
            return Error(401, "The sign-in could not be verified.");
        }
        return SignedIn(ClaimsToken(user, null, deviceId: login.DeviceId));
    }

    private User? SamlUser(string samlResponse)
    {
        try
        {
            var id = (string?)XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(samlResponse))).Attribute("ID");
            return id != null && _samlAssertions.TryRemove(id, out var issued) && issued.Expires > DateTimeOffset.UtcNow ? issued.User : null;
        }
        catch (Exception e) when (e is FormatException or System.Xml.XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// The certificate must come from the CA and have signed "deviceId|time" of this device within
    /// five minutes; its common name is the user.
    /// </summary>
    private User? CertificateUser(LoginRequest login)
    {
        try
        {
            var signed = login.SignedData;
            using var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(signed?.Certificate ?? ""));
            using var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(Pki.Ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var data = Convert.FromBase64String(signed!.Data ?? "");
            using var key = certificate.GetRSAPublicKey();
            var parts = Encoding.UTF8.GetString(data).Split('|');
            if (!chain.Build(certificate) || key == null || parts.Length != 2 || parts[0] != login.DeviceId ||
                (DateTimeOffset.UtcNow - DateTimeOffset.Parse(parts[1])).Duration() > TimeSpan.FromMinutes(5) ||
                !key.VerifyData(data, Convert.FromBase64String(signed.Signature ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return null;
            }
            return Users.Find(login.ProviderName, certificate.GetNameInfo(X509NameType.SimpleName, false));
        }
        catch (Exception e) when (e is FormatException or CryptographicException or NullReferenceException)
        {
            return null;
        }
    }
}
