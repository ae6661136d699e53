/*
 * Checks the client's token handling with tokens built here. JWTs are assembled from base64url
 * JSON segments, RS256-signed with a key shared by every test in the class, then fed through
 * TokenParser into a TokenProvider, whose setters, UpdateTokenId and validity properties are
 * checked. The helpers chain together: Part encodes one segment, Jwt joins and signs the header
 * and payload, Claims and Authorize parse those JWTs into the provider's types, and Authentication
 * wraps a claims token so that a provider can be seeded. Other cases cover JWT signature checks,
 * VPN certificate issue and reuse through CertificateProvider with an in-memory storage and a
 * local CA, and the SslWrapper pack and unpack pair.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Ssl;
using Shared.Utility.Json;
using Xunit;

namespace Shared.Tests.Tokens;

public class TokenTests
{
    /// <summary>
    /// One 2048-bit key for the whole class. Jwt signs with it unless another key is passed, and
    /// JwtWithBadSignatureIsRejected verifies against its public half.
    /// </summary>
    private static readonly RSA ControllerKey = RSA.Create(2048);

    /// <summary>
    /// Serializes the value to UTF-8 JSON and base64url-encodes it, which gives one dot-separated
    /// JWT segment. Anonymous property names become the JSON names exactly as written.
    /// </summary>
    private static string Part(object value) => Base64UrlEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(value));

    /// <summary>
    /// A JWT as the controller issues it, RS256-signed with the given key.
    /// </summary>
    private static string Jwt(object payload, RSA? key = null)
    {
        // The signing input is the header segment and the payload segment joined by a dot, in that
        // order. The signature covers exactly these ASCII bytes, so changing either segment
        // afterwards breaks verification.
        var signed = Part(new { alg = "RS256", typ = "JWT" }) + "." + Part(payload);
        // RSASSA-PKCS1-v1_5 over SHA-256 is the scheme that the RS256 header names.
        var signature = (key ?? ControllerKey).SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Appending the base64url signature as the third segment gives the compact
        // header.payload.signature form.
        return signed + "." + Base64UrlEncoder.Encode(signature);
    }

    /// <summary>
    /// Parses a claims JWT signed with the shared key. The far-off expiry keeps it valid for any
    /// run, and the null-forgiving operator relies on the parser returning a token for this
    /// well-formed input.
    /// </summary>
    private static ClaimsToken Claims(string tokenId, string distinguishedName) =>
        TokenParser.ParseClaimsToken(Jwt(new { tokenId, distinguishedName, username = "alice", expires = "2099-01-01T00:00:00Z" }))!;

    /// <summary>
    /// Authentication data that holds only the claims token. The other arguments are empty
    /// collections, nulls, false and zero.
    /// </summary>
    private static AuthenticationData Authentication(ClaimsToken claimsToken) =>
        new(claimsToken, [], [], null, [], [], false, false, null, 0, false);

    /// <summary>
    /// The authorization reply as the controller sends it, one site per (name, token id, expiry).
    /// </summary>
    private static AuthorizationData Authorize(params (string Site, string TokenId, DateTimeOffset Expires)[] sites)
    {
        // The controller's JSON reply has one site per tuple, each with a gateway, a route and an
        // entitlement token whose tokenId and expires come from the tuple. A final site named
        // NotEntitled is appended with no entitlement token, so a lookup for it must find nothing.
        var json = JsonSerializer.Serialize(new
        {
            sites = sites.Select(site => (object)new
            {
                apiVersion = 4,
                id = site.Site.ToLowerInvariant(),
                name = site.Site,
                vpnProtocol = "tls",
                gateways = new[] { new { name = site.Site + "-gw", host = "127.0.0.1:4443", weight = 100 } },
                routing = new { routes = new[] { "10.0.0.0/8" }, entitlementBasedRouting = true },
                entitlementToken = Jwt(new
                {
                    tokenId = site.TokenId,
                    expires = site.Expires.ToString("O"),
                    allocatedIp = new { v4 = "10.1.0.7" },
                    entitlements = new[] { new { name = site.Site + " wiki", policyNames = new[] { "Staff" } } }
                })
            }).Append(new { id = "x", name = "NotEntitled", vpnProtocol = "tls" })
        });
        // The JSON goes through the program's own deserializer into the response contract;
        // TokenParser then turns that into the AuthorizationData the provider takes.
        return TokenParser.ParseAuthorizationData(Serializer.ToObject<AuthorizationResponseContract>(json));
    }

    [Fact]
    public void ClaimsTokenWithAnotherDistinguishedNameIsRefused()
    {
        // The first claims token fixes the distinguished name that later claims tokens are
        // compared with.
        var provider = new TokenProvider { AuthenticationData = Authentication(Claims("c1", "CN=alice,OU=Staff")) };

        // The same distinguished name with a new token id is accepted and replaces the current
        // token.
        provider.ClaimsToken = Claims("c2", "CN=alice,OU=Staff");
        Assert.Equal("c2", provider.ClaimsToken.Info.TokenId);

        // A different distinguished name throws, and nothing changes before the throw: the stored
        // token is still c2 afterwards.
        Assert.Throws<InvalidClaimsTokenException>(() => provider.ClaimsToken = Claims("c3", "CN=mallory,OU=Staff"));
        Assert.Equal("c2", provider.AuthenticationData.ClaimsToken.Info.TokenId);
    }

    /// <summary>
    /// After the sign-out's CleanUp, or with authorization data that holds no tokens, tokens and
    /// token ids that still come in find nothing to update.
    /// </summary>
    [Fact]
    public void ASignedOutProviderTakesNoTokens()
    {
        var provider = new TokenProvider { AuthenticationData = Authentication(Claims("c1", "CN=alice")) };
        // CleanUp ends the session. After it, setting ClaimsToken leaves it null, and
        // UpdateTokenId finds no token with the id and returns false.
        provider.CleanUp();
        provider.ClaimsToken = Claims("c2", "CN=alice");
        Assert.Null(provider.ClaimsToken);
        Assert.False(provider.UpdateTokenId("e1", 0));

        // Empty authorization data holds no entitlement tokens. Their validity therefore reads
        // Expired, and every site lookup gives null.
        provider.AuthorizationData = new AuthorizationData();
        Assert.Equal(TokenValidity.Expired, provider.EntitlementTokensValidity);
        Assert.Null(provider.GetEntitlementToken("Office"));
        Assert.False(provider.UpdateTokenId("e1", 0));
    }

    [Fact]
    public void EntitlementTokensAreReplacedPerSite()
    {
        var provider = new TokenProvider { AuthenticationData = Authentication(Claims("c1", "CN=alice")) };
        var updates = new List<AuthorizationData>();
        // Collects each AuthorizationData that OnEntitlementTokensUpdated delivers. The handler
        // returns a finished task because the event expects a Task.
        provider.OnEntitlementTokensUpdated += data =>
        {
            updates.Add(data);
            return Task.CompletedTask;
        };
        // An expiry one hour ahead keeps every entitlement token valid for the whole test.
        var later = DateTimeOffset.UtcNow.AddHours(1);

        // Two sites, Office and Lab. The reply also carries NotEntitled, which has no token.
        provider.AuthorizationData = Authorize(("Office", "e1", later), ("Lab", "e2", later));
        var office = provider.GetEntitlementToken("Office");
        Assert.Equal("e1", office.TokenInfo.TokenId);
        // These values come from the entitlement JWT payload: allocatedIp.v4 and the names of its
        // entitlements.
        Assert.Equal("10.1.0.7", office.TokenInfo.AllocatedIpv4);
        Assert.Equal(["Office wiki"], office.SiteEntitlements.Entitlements.Select(entitlement => entitlement.Name));
        // SiteParser builds a site from the token and an SPA setting. Its single gateway carries
        // the site's vpnProtocol, tls.
        var site = SiteParser.CreateSite(office, new Shared.Client.Spa.SpaConfigWithMode());
        Assert.Equal("tls", site.Gateways.Single().Protocol);
        // Sites built apart are equal and hash alike, unless their SPA settings differ.
        Assert.Equal(site.GetHashCode(), SiteParser.CreateSite(office, new Shared.Client.Spa.SpaConfigWithMode()).GetHashCode());
        // A different SPA mode makes otherwise identical sites unequal.
        Assert.NotEqual(site, SiteParser.CreateSite(office, new Shared.Client.Spa.SpaConfigWithMode { Mode = "Enabled" }));
        // NotEntitled had no entitlement token, so the lookup gives null. The authorization data
        // carries no claims token of its own.
        Assert.Null(provider.GetEntitlementToken("NotEntitled"));
        Assert.Null(provider.AuthorizationData.ClaimsToken);

        // A second reply moves Office to e3 and leaves Lab on e2. Each site's token is replaced by
        // the newer one, validity stays Ok, and the event has now fired twice.
        provider.AuthorizationData = Authorize(("Office", "e3", later), ("Lab", "e2", later));
        Assert.Equal("e3", provider.GetEntitlementToken("Office").TokenInfo.TokenId);
        Assert.Equal("e2", provider.GetEntitlementToken("Lab").TokenInfo.TokenId);
        Assert.Equal(TokenValidity.Ok, provider.EntitlementTokensValidity);
        Assert.Equal(2, updates.Count);
    }

    [Fact]
    public void ExpiredTokensAreSeenAsExpired()
    {
        var provider = new TokenProvider { AuthenticationData = Authentication(Claims("c1", "CN=alice")) };
        var claimsExpired = 0;
        // Counts calls to OnClaimsTokenExpired; the handler is a plain Action.
        provider.OnClaimsTokenExpired += () => claimsExpired++;
        // Expiry times come with any offset; GatewayLogic compares them with the local clock.
        provider.AuthorizationData = Authorize(
            ("Office", "e1", DateTimeOffset.UtcNow.AddMinutes(-5).ToOffset(TimeSpan.FromHours(-11))),
            ("Lab", "e2", DateTimeOffset.UtcNow.AddMinutes(5).ToOffset(TimeSpan.FromHours(13))));

        // The offsets −11 h and +13 h move the written clock times far from the instants. These
        // checks hold only if ExpirationTime reflects the instant: Office ended five minutes ago
        // and Lab ends in five minutes.
        Assert.True(provider.GetEntitlementToken("Office").TokenInfo.ExpirationTime < DateTime.Now);
        Assert.True(provider.GetEntitlementToken("Lab").TokenInfo.ExpirationTime > DateTime.Now);

        // A gateway reports no time left: the matching token kind is expired.
        Assert.True(provider.UpdateTokenId("e1", 0));
        // With zero time reported for e1, UpdateTokenId returns true and the entitlement tokens
        // read Expired as a whole. The claims token stays Ok.
        Assert.Equal(TokenValidity.Expired, provider.EntitlementTokensValidity);
        Assert.Equal(TokenValidity.Ok, provider.ClaimsTokenValidity);

        // Zero time reported for c1 expires the claims token and raises OnClaimsTokenExpired
        // exactly once.
        Assert.True(provider.UpdateTokenId("c1", 0));
        Assert.Equal(TokenValidity.Expired, provider.ClaimsTokenValidity);
        Assert.Equal(1, claimsExpired);
        // An id that matches no token returns false.
        Assert.False(provider.UpdateTokenId("gone", 0));
    }

    [Fact]
    public void JwtWithBadSignatureIsRejected()
    {
        // The payload is shaped as the verified DNS names contract, with the expiration a day
        // ahead.
        var payload = new { expiration = DateTime.UtcNow.AddDays(1), names = new[] { "ctrl.test" }, hashes = Array.Empty<string>() };
        var jwt = Jwt(payload);
        // PEM of the shared key's public half in SubjectPublicKeyInfo form, which is the form
        // ParseJwt takes here.
        var publicKey = ControllerKey.ExportSubjectPublicKeyInfoPem();
        Assert.Equal(["ctrl.test"], TokenParser.ParseJwt<VerifiedDnsNamesContract>(jwt, publicKey).Names);

        // The same JWT checked against another key's public PEM fails with CryptographicException.
        using var otherKey = RSA.Create(2048);
        Assert.Throws<CryptographicException>(() => TokenParser.ParseJwt<VerifiedDnsNamesContract>(jwt, otherKey.ExportSubjectPublicKeyInfoPem()));

        // Only the payload segment is swapped; the old header and signature are kept. The
        // signature no longer matches the signed bytes, so ParseJwt refuses the token.
        var parts = jwt.Split('.');
        var forged = parts[0] + "." + Part(payload with { names = ["evil.test"] }) + "." + parts[2];
        Assert.Throws<CryptographicException>(() => TokenParser.ParseJwt<VerifiedDnsNamesContract>(forged, publicKey));

        // A device claims token from CreateDeviceClaimsToken is refused under this key as well.
        var unsigned = TokenParser.CreateDeviceClaimsToken(new DeviceClaimsToken(new() { ["os"] = "linux" }))!;
        Assert.Throws<CryptographicException>(() => TokenParser.ParseJwt<VerifiedDnsNamesContract>(unsigned, publicKey));
        // A string without dot-separated segments throws FormatException rather than
        // CryptographicException.
        Assert.Throws<FormatException>(() => TokenParser.ParseJwt<VerifiedDnsNamesContract>("not-a-jwt", publicKey));
    }

    [Fact]
    public void VpnCertificateIsSignedByTheCaStoredAndReloaded()
    {
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=Test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Basic constraints mark the certificate as a CA, which lets the certificates it issues
        // chain to it.
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // TestCa signs the provider's requests with this CA and counts how many it signed.
        var controller = new TestCa(ca);
        var storage = new MemoryStorage();
        var tokenProvider = new TokenProvider { AuthenticationData = Authentication(Claims("c1", "CN=alice")) };
        // The storage key is derived from the controller URL and the user's distinguished name.
        // The PKCS#12 is stored under it.
        var storageName = ControllerCertificate.CreateCertificateStorageName(new ControllerUrl(new Uri("https://ctrl.test")), "CN=alice");

        var provider = new CertificateProvider(storage, tokenProvider);
        // Nothing is stored yet, so the provider asks the controller to sign, stores the result
        // and returns true.
        Assert.True(provider.RetrieveVpnCertificate(controller, storage, storageName));

        // The stored value is the base64 of a PKCS#12, and it is the same string the provider
        // exposes as VpnCertificate.
        var stored = storage.ClientCertificates[storageName];
        Assert.Equal(stored, provider.VpnCertificate);
        // The PKCS#12 carries its private key, and a chain built with the test CA as the only
        // custom root succeeds. Revocation checking is off because these certificates name no
        // revocation source.
        using (var p12 = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(stored), null))
        {
            Assert.True(p12.HasPrivateKey);
            using var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            Assert.True(chain.Build(p12));
        }

        // After a restart the stored PKCS#12 is used without asking the controller.
        var restarted = new CertificateProvider(storage, tokenProvider);
        // A new provider over the same storage finds the stored PKCS#12 and returns it without
        // signing, so Signed stays at 1.
        Assert.True(restarted.RetrieveVpnCertificate(controller, storage, storageName));
        Assert.Equal(stored, restarted.VpnCertificate);
        Assert.Equal(1, controller.Signed);

        // A forced renewal makes a new key pair and certificate.
        restarted.CertificationForceUpdate = CertificationForceUpdate.VpnCert;
        // Forcing VpnCert sends a fresh request: Signed rises to 2, the stored PKCS#12 changes,
        // and the flag goes back to NoUpdate.
        Assert.True(restarted.RetrieveVpnCertificate(controller, storage, storageName));
        Assert.Equal(2, controller.Signed);
        Assert.NotEqual(stored, storage.ClientCertificates[storageName]);
        Assert.Equal(CertificationForceUpdate.NoUpdate, restarted.CertificationForceUpdate);
    }

    [Fact]
    public void PackAndUnpackRoundTrip()
    {
        // Twenty copies of the same JSON make the input repetitive, so mode 2 can pack it into
        // fewer bytes than the input.
        var message = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("""{"jsonrpc":"2.0","method":"login"}""", 20)));
        // As VpnProxySite frames it: the packed bytes replace the copy at offset 5 and must fit.
        var frame = new byte[5 + message.Length];
        // Packs into frame starting at offset 5 with at most message.Length bytes allowed. The
        // return value is the packed length.
        var packed = SslWrapper.shim_pack(2, message, message.Length, frame, 5, message.Length);
        // The packed length must be positive and strictly shorter than the input.
        Assert.InRange(packed, 1, message.Length - 1);

        // The output buffer is 64 times the packed length.
        var output = new byte[packed * 64];
        // Unpacking the packed bytes from offset 5 must give back exactly the original message.
        var unpacked = SslWrapper.shim_unpack(2, frame, 5, packed, output, output.Length);
        Assert.Equal(message, output[..unpacked]);
        // Mode 0 copies the input unchanged and returns its length.
        Assert.Equal(message.Length, SslWrapper.shim_unpack(0, message, 0, message.Length, output, output.Length));

        // A negative result signals failure. Here that is a 10-byte output too small for the
        // message, and plain JSON handed to mode 2 as if it were packed.
        Assert.True(SslWrapper.shim_unpack(2, frame, 5, packed, output, 10) < 0);
        Assert.True(SslWrapper.shim_unpack(2, message, 0, message.Length, output, output.Length) < 0);
        // 200 random bytes do not pack into 200 or fewer, so packing with that limit returns a
        // negative value.
        var noise = RandomNumberGenerator.GetBytes(200);
        Assert.True(SslWrapper.shim_pack(2, noise, noise.Length, new byte[205], 5, noise.Length) < 0);
    }

    /// <summary>
    /// The controller's CSR endpoint: it signs the public key with the test CA. ControllerApi, which
    /// implements IVpnCertificateFetcher in the program, needs the REST fetcher and the controller
    /// stand-in, which do not exist yet.
    /// </summary>
    private class TestCa(X509Certificate2 ca) : IVpnCertificateFetcher
    {
        /// <summary>
        /// Counts signing requests, so a reused stored certificate can be told apart from a newly
        /// signed one.
        /// </summary>
        public int Signed { get; private set; }

        /// <summary>
        /// Imports the public key PEM and issues a 30-day certificate for a fixed subject, signed
        /// by the CA with a random 8-byte serial. It returns the certificate as PEM.
        /// </summary>
        public string SignVpnCertificate(string rsaPublicKey)
        {
            using var key = RSA.Create();
            key.ImportFromPem(rsaPublicKey);
            var request = new CertificateRequest("CN=alice", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
            Signed++;
            return certificate.ExportCertificatePem();
        }
    }

    /// <summary>
    /// Only the client-certificate members hold data, in a dictionary keyed by storage name. The
    /// events ignore handlers, and every other member throws NotSupportedException, so any use of
    /// them fails the test.
    /// </summary>
    private class MemoryStorage : ISecureStorage
    {
        public Dictionary<string, string> ClientCertificates { get; } = new();

        public event Action OnReload { add { } remove { } }
        public event Action<string> OnBlobChanged { add { } remove { } }
        /// <summary>
        /// An unknown storage name gives null.
        /// </summary>
        public string? FetchClientCertificate(string storageName) => ClientCertificates.GetValueOrDefault(storageName);
        public void StoreClientCertificate(string storageName, string certificate) => ClientCertificates[storageName] = certificate;
        public void RemoveClientCertificate(string storageName) => ClientCertificates.Remove(storageName);
        public string? FetchOnBoardingCookie(string key) => throw new NotSupportedException();
        public void StoreOnBoardingCookie(string key, string? cookie) => throw new NotSupportedException();
        public string? FetchCaCertificate(string host, bool throwIfNotStoredInSystem) => throw new NotSupportedException();
        public void StoreCaCertificate(string host, string certificate) => throw new NotSupportedException();
        public string? FetchNextCaCertificate(string host) => throw new NotSupportedException();
        public void StoreNextCaCertificate(string host, string certificate) => throw new NotSupportedException();
        public void MigrateNextCaCertificate(string host, string oldOnBoardingPrefix, string newOnBoardingPrefix) => throw new NotSupportedException();
        public Credentials? FetchCredentials(string profile) => throw new NotSupportedException();
        public bool HasCredentials(string profile) => throw new NotSupportedException();
        public void StoreCredentials(Credentials credentials, string profile) => throw new NotSupportedException();
        public void RemoveCredentials(string profile) => throw new NotSupportedException();
        public string? FetchOidcRefreshToken(string providerName) => throw new NotSupportedException();
        public void StoreOidcRefreshToken(string providerName, string refreshTokenJson) => throw new NotSupportedException();
        public void RemoveOidcRefreshToken(string providerName) => throw new NotSupportedException();
        public void SaveFromBlob(string blob) => throw new NotSupportedException();
        public void Wipe() => throw new NotSupportedException();
    }
}
