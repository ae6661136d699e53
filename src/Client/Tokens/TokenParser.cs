/*
 * Token format. Every token is a JWT: base64url(header) "." base64url(payload) "." base64url(signature),
 * header and payload being UTF-8 JSON objects.
 *
 * Claims token ("claimsToken" of the authentication, refresh-token and authorization replies):
 * RS256, signed by the controller. The client keeps the raw string and sends it back; it does not
 * check the signature (the gateways do). Payload claims read:
 *   "tokenId"            string, the id gateways name in token renewal and revocation notices
 *   "distinguishedName"  string, the user's distinguished name; it must stay the same across
 *                        refreshes and names the stored VPN certificate
 *   "username"           string, the user name shown in the session details
 * Any other claim is ignored.
 *
 * Entitlement token (each site's "entitlementToken" in the authorization reply): RS256, signed by
 * the controller, not checked here, forwarded raw to the site's gateways. Its payload is an
 * EntitlementTokenContract; read are:
 *   "tokenId"      string
 *   "expires"      ISO 8601 date-time with offset, e.g. "2026-01-31T12:00:00Z"
 *   "allocatedIp"  {"v4": string, "v6": string}, the addresses allocated on that site
 *   "entitlements" [{"name", "policyNames" [..], "primarySite", "conditions", "actions",
 *                  "appShortcut", "appShortcuts"}]; ControllerApi reads "policyNames" unchecked,
 *                  so each entitlement carries it (possibly empty)
 * ("issued", "claimsTokenId", "gatewayIds" and "entitlementScripts" are carried but not read.)
 * Only sites that come with an entitlement token count as entitled.
 *
 * Device claims token ("untrustedClaimsToken", made by CreateDeviceClaimsToken): an unsigned JWT,
 * header {"alg":"none","typ":"JWT"}, payload the device claims object {"<claim name>": value, ...},
 * and an empty signature part, so the string ends with ".".
 *
 * ParseJwt<T> is for signed documents the client must trust (verified DNS names): header "alg"
 * must be "RS256" and the signature must verify with the given PEM public key, else it throws
 * CryptographicException; a malformed token throws FormatException.
 */
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Cryptography;
using Shared.Utility.Json;

namespace Shared.Client.Tokens;

public static class TokenParser
{
    private const string UnsignedHeader = """{"alg":"none","typ":"JWT"}""";

    /// <summary>
    /// No device claims (none collected yet) give no token.
    /// </summary>
    public static string? CreateDeviceClaimsToken(DeviceClaimsToken? deviceClaimsToken)
    {
        if (deviceClaimsToken == null)
        {
            return null;
        }

        return Encode(UnsignedHeader) + "." + Encode(Serializer.ToJson(deviceClaimsToken.Claims)) + ".";
    }

    public static T ParseJwt<T>(string jwt, string publicKeyPem)
    {
        var parts = Split(jwt);
        var header = ReadPart<JwtHeader>(parts[0]);
        if (header.Alg != "RS256")
        {
            throw new CryptographicException($"JWT algorithm '{header.Alg}' is not RS256.");
        }

        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKeyPem);
        var signedPart = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
        if (!rsa.VerifyData(signedPart, Decode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
        {
            throw new CryptographicException("JWT signature does not verify with the given key.");
        }

        return ReadPart<T>(parts[1]);
    }

    /// <summary>
    /// A missing token gives null.
    /// </summary>
    public static ClaimsToken? ParseClaimsToken(string? token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        return new ClaimsToken(token, ReadPart<ClaimsTokenInfo>(Split(token)[1]));
    }

    public static AuthorizationData ParseAuthorizationData(AuthorizationResponseContract contract)
    {
        var tokens = (contract.Sites ?? [])
            .Where(site => site.EntitlementToken != null)
            .Select(ParseEntitlementToken)
            .ToList();

        return new AuthorizationData
        {
            Tokens = tokens,
            SiteEntitlements = tokens.Select(token => token.SiteEntitlements).ToList(),
            RingfenceRules = contract.RingfenceRules ?? [],
            ProxyAutoConfigUrl = contract.ProxyAutoConfig?.Url,
            ProxyAutoConfigPersist = contract.ProxyAutoConfig?.Persist ?? false,
            TrustedNetworkCheckDnsSuffix = contract.TrustedNetworkCheck?.DnsSuffix,
            ClientSettings = contract.ClientSettings,
            ProfileSettings = contract.ProfileSettings,
            HelpUrl = contract.HelpUrl,
            ClaimsToken = ParseClaimsToken(contract.ClaimsToken),
            MessageOfTheDay = contract.MessageOfTheDay,
            TamperProofing = contract.TamperProofing,
            DnsSettings = contract.DnsSettings,
            BlockLocalDnsRequests = contract.BlockLocalDnsRequests,
            ClientUpdateUrl = contract.ClientUpdateUrl,
            ForceClientUpdate = contract.ForceClientUpdate
        };
    }

    private static EntitlementToken ParseEntitlementToken(SiteInfoContract site)
    {
        var body = ReadPart<EntitlementTokenContract>(Split(site.EntitlementToken!)[1]);

        var tokenInfo = new EntitlementTokenInfo
        {
            TokenId = body.TokenId,
            ExpirationTime = DateTimeOffset.Parse(body.Expires ?? "", CultureInfo.InvariantCulture).LocalDateTime,
            AllocatedIpv4 = body.AllocatedIp?.V4,
            AllocatedIpv6 = body.AllocatedIp?.V6
        };

        var siteInfo = new EntitlementSiteInfo
        {
            Id = site.SiteId,
            Name = site.SiteName,
            Description = site.Description,
            ApiVersion = site.ApiVersion,
            SpaKey = site.SpaKey,
            SpaKeyName = site.SpaKeyName,
            Routes = site.Routing?.Routes,
            ExcludedRoutes = site.Routing?.ExcludedRoutes,
            EntitlementBasedRouting = site.Routing?.EntitlementBasedRouting ?? false,
            Gateways = (site.Gateways ?? []).Select(gateway => new EntitlementSiteGateway
            {
                Name = gateway.Name,
                Host = gateway.Host,
                VpnProtocol = site.VpnProtocol,
                Weight = gateway.Weight
            }).ToList(),
            ConnectionBrokers = site.ConnectionBrokers ?? []
        };

        return new EntitlementToken(site.EntitlementToken!, tokenInfo, siteInfo,
            new SiteEntitlements(site.SiteName, body.Entitlements ?? []));
    }

    private static string[] Split(string jwt)
    {
        var parts = jwt.Split('.');
        if (parts.Length != 3)
        {
            throw new FormatException($"A JWT has 3 parts, this one has {parts.Length}.");
        }

        return parts;
    }

    private static string Encode(string json) => Base64UrlEncoder.Encode(Encoding.UTF8.GetBytes(json));

    private static byte[] Decode(string part) => Base64Url.DecodeFromChars(part);

    private static T ReadPart<T>(string part)
    {
        try
        {
            return Serializer.ToObject<T>(Encoding.UTF8.GetString(Decode(part)));
        }
        catch (JsonException e)
        {
            throw new FormatException("A JWT part is not valid JSON: " + e.Message, e);
        }
    }

    private class JwtHeader
    {
        [JsonPropertyName("alg")]
        public string? Alg { get; set; }
    }
}
