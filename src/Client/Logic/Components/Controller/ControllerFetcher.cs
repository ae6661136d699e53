/*
 * Wraps an IRestFetcher to call a controller's REST API for sign-in, OTP, authorization,
 * certificates, identity provider lookup, device script download, log upload and logout. Most
 * calls turn a claims token into a bearer header and send a location string that starts with the
 * HTTP verb, such as "POST:" or "GET:". Almost every call goes through Request, which turns a
 * not-acceptable reply into ControllerApiVersionIncompatibleException; log upload calls the
 * fetcher directly and skips that. Authentication replies are filtered so device scripts are kept
 * only when a verified DNS names JWT names or hashes the controller hostname. The one piece of
 * shared state is _oldController, which moves OTP seed setup from POST to GET for the rest of the
 * instance's life.
 */
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Contracts.Error;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Tokens;
using Shared.Client.Tokens.Contracts;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Cryptography;
using Shared.Debug;
using Shared.Extensions;
using Shared.Http.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Shared.Client.Logic.Components.Controller; 

public class ControllerFetcher : IControllerFetcher, IDisposable
{
    /// <summary>
    /// Owns the transport; Connect, ResetConnection and Dispose all pass straight through to it.
    /// </summary>
    private IRestFetcher fetcher;

    /// <summary>
    /// Controller hostname, checked against verified DNS names JWTs to decide whether device
    /// scripts may be kept.
    /// </summary>
    private string hostname;

    const string UriAuthentication = "/authentication/";
    const string UriAuthenticationRefresh = "/authentication/refresh-token";
    /// <summary>
    /// Takes the provider id through string.Format in the older GET form of OTP seed setup.
    /// </summary>
    const string UriInitializeOtpSeedGet = "/authentication/otp/initialize/?provider_id={0}";
    const string UriInitializeOtpSeedPost = "/authentication/otp/initialize/";
    const string UriOtpAuthentication = "/authentication/otp/";
    const string UriInitializeOnBoardingOtpSeed = "/authentication/on-boarding/otp/initialize/";
    const string UriOnBoardingOtpAuthentication = "/authentication/on-boarding/otp/";
    const string UriAuthorization = "/authorization/";
    const string UriEnterPassword = "/authentication/enter-password";
    const string UriSignCertificate = "/certificate-authority/csr/client/";
    const string UriCaCertificate = "/certificate-authority/ca/";
    const string UriNextCaCertificate = "/certificate-authority/ca/next";
    const string UriProviderNames = "/identity-providers/";
    const string UriProviderNamesId = "/identity-providers/by-id/";

    const string UriDeviceScriptsDownload = "/device-scripts/download";
    /// <summary>
    /// Formatted with {0} as the log id and {1} as the hostname, and neither is escaped here.
    /// </summary>
    const string UriUploadLogs = "/logs/{0}?hostname={1}";

    const string UriLogout = "/authentication/logout/";

    /// <summary>
    /// Set to true the first time a POST for OTP seed setup gets a not-allowed error. Nothing in
    /// this class resets it, so every later InitializeOtpSeed call on this instance goes straight
    /// to the GET form.
    /// </summary>
    private bool _oldController = false;

    public ControllerFetcher(IRestFetcher fetcher, string hostname)
    {
        this.fetcher = fetcher;
        this.hostname = hostname;
    }

    public void Connect()
    {
        fetcher.Connect();
    }

    public void Dispose()
    {
        fetcher?.Dispose();
    }

    /// <summary>
    /// claimsToken must not be null because its Token is read. When a device claims token is
    /// passed, it is added to the header as UntrustedClaimsToken next to the claims token.
    /// </summary>
    private static AuthorizationHeader CreateAuthorizationHeader(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken = null)
    {
        AuthTokenContract claimsTokenContract;
        if (deviceClaimsToken != null)
        {
            claimsTokenContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken.Token,
                UntrustedClaimsToken = TokenParser.CreateDeviceClaimsToken(deviceClaimsToken)
            };
        }
        else
        {
            claimsTokenContract = new AuthTokenContract
            {
                ClaimsToken = claimsToken.Token
            };
        }

        var authorizationHeader = new AuthorizationHeader
        {
            Authorization = CreateAuthorizationBearer(claimsTokenContract)
        };

        Log.Debug($"AuthorizationHeader size={authorizationHeader.Authorization.Length}");
        return authorizationHeader;
    }

    private static string CreateAuthorizationBearer(AuthTokenContract claimsTokenContract)
    {
        // The bearer value is the UTF-8 JSON of the contract in base64, not a signed token, so the
        // server gets both tokens as one object.
        var claimsTokenBytes = JsonSerializer.SerializeToUtf8Bytes(claimsTokenContract);

        return "Bearer " + Convert.ToBase64String(claimsTokenBytes);
    }

    /// <summary>
    /// Only HttpNotAcceptableException is caught. Its body is read as the server's version error,
    /// so callers can tell an API mismatch from any other HTTP failure. All other exceptions
    /// propagate unchanged.
    /// </summary>
    private TOut Request<TOut, TIn>(string location, TIn data, AuthorizationHeader header = null, int extraTimeout = 0) where TOut : new()
    {
        try
        {
            return fetcher.Fetch<TOut, TIn>(location, data, header, extraTimeout);
        }
        catch (HttpNotAcceptableException e)
        {
            var error = NotAcceptableRestErrorContract.FromBody(e.Body);
            throw new ControllerApiVersionIncompatibleException(e.Message, e, error);
        }
    }

    public void ResetConnection()
    {
        fetcher.ResetConnection();
    }

    /// <summary>
    /// Tries the embedded production key first and the embedded test key second. The flag in the
    /// result tells the caller which key verified the JWT.
    /// </summary>
    private static (VerifiedDnsNamesContract Jwt, bool UsedTestKey) VerifyAndParseVerifiedDnsNamesJwt(string jwt)
    {
        try
        {
            try
            {
                const string verifiedDnsNamesPublicKey = """
                                                         -----BEGIN PUBLIC KEY-----
                                                         MIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEAvenix6gDvilaDj0pXhGq
                                                         ny/0xjItrak/CFBd86KR236wStVJvvs6JxyxLKropXoW3dsdh3U+6U4G/IKcoAbY
                                                         sAvBNk82Zeimz/6NiI+1XGwqZN54loYYm+uOyKUntYo6nvil1jKqQSuC6a97vBpv
                                                         j6r2xQ/L9N2GO7Z1ozBLSll0VOWlNFjA92BMsjneUKtKvm2jLmqY58c3l9f7fTF1
                                                         LGhpnvbLE4jHXnVsVLSMIfKQXjxIQMB6vry9+E56NsnBQ16in9V2a3J4oJvY6+HE
                                                         7xt3ZVVczZS07nLyGyZFRmh0VEPdEN7UhWo8nh41WACB+DxOZ6tvnABLZfBz4P6c
                                                         Z/L2Q9gUy7idirodz1Hy5jqiQcpuosqneRc+MDncIyYT5IFrJwTvUYXdf5/vf7MY
                                                         h+kaRBf4TOmKEWKoX8A9/h1FwmKvJSrM2QbvTkGk5QAV3zxQVrTVqQSC6Cp6oXlF
                                                         d/TYLWnPG1er+rnb/QDHaqE02yZl5HFWSxrt0N+P+zK8WQTaox5wZJBSnYNE02Dn
                                                         h/Pq8fqi/l+0F65r6chhb8H91noCAnGcZ/uq0/eSGVMI6gav68i072IszdnpoHLu
                                                         Mrjy8+MQwzNsctPSQEyTC8zrOwHA7lY66TjLzR1PLdqwjjuBYRr2tBFX+8cLUGEw
                                                         F4CrMJMtwrQWxbSawVLqP+ECAwEAAQ==
                                                         -----END PUBLIC KEY-----
                                                         """;

                return (TokenParser.ParseJwt<VerifiedDnsNamesContract>(jwt, verifiedDnsNamesPublicKey), false);
            }
            catch (CryptographicException ex)
            {
                try
                {
                    Log.Warn("Failed to verify Verified DNS Names JWT. " + ex.Message + ". Will try with the test key.");

                    const string verifiedDnsNamesTestPublicKey = """
                                                                 -----BEGIN PUBLIC KEY-----
                                                                 MIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEAtAAi7b2wq9tyczYO1JYc
                                                                 e71ieFC74/VgcvyQa9S7zJ5mog8W7k5kMx98TpXPMAR+979W9uVFqHVprAYuPD4v
                                                                 9MKy5MRwyCoknvLK3aisB9Gt89uIx/jYeauoZNdWXXEvVL5IkHa4Y92qY1yuWh47
                                                                 jHnxzP4DhRkYvkC/p6hLQWNCN8hmcCxMEFScvHE2/0S/FCLQevTSYpQ9GI6RXZeo
                                                                 vEMhsU8uLzS3Serb1IbemLrPO73mBzZXxRlGFuMdwmJ1thtN5Aj/mMAr6pyDN2V3
                                                                 UjpqH4jLAGvTcwDzL5bAD2HS69H5DseLP79/KxkWcdewYy+lqGW78cqmNSQMmqgK
                                                                 4sATbuwnnyMvbpBVQFKjjU8Oy8POi3xwUfWAuKiSu4gHZX2UtJlpgVnOGaoDbmwE
                                                                 I8WuqgbVPjrRVtZ6kmhT305h8hKoLDlYv34KauYeFsz2WBFdj95KULsQxWVIrZlA
                                                                 vE0Fp4h30Lw0SOMyEL/3VarLEHwDbDqK/2pmu70WtZ9q7kcT4pwLHPRvzF79+BX/
                                                                 +mvJImgmmbsixTvkNrRLTF3Z/EWvqOEbboZTjk19/t8HVvp1YkZoRXtlHwWhwKpZ
                                                                 uXLvyz/b3LG4MS3l1s3HzSnntp2HTCUNtiELBFBOMwlqpm6HzyutT1mNRLTIW7+J
                                                                 MRrFkhPQTRUra1HH26mdPu8CAwEAAQ==
                                                                 -----END PUBLIC KEY-----
                                                                 """;

                    return (TokenParser.ParseJwt<VerifiedDnsNamesContract>(jwt, verifiedDnsNamesTestPublicKey), true);
                }
                catch (CryptographicException)
                {
                    Log.Warn("Failed to verify Verified DNS Names JWT with the test key as well. " + ex.Message + ". Ignoring it.");
                }
            }
        }
        catch (FormatException ex)
        {
            Log.Warn("Format error on Verified DNS Names JWT. " + ex.Message + ". Ignoring it.");
        }

        // A null contract means the JWT could not be verified or parsed, and the caller skips it.
        return (null, false);
    }

    /// <summary>
    /// Returns true as soon as one valid JWT matches the hostname and false if none do, including
    /// for an empty list. Each JWT is checked in turn: verify, check expiry, apply the test-key
    /// limit, then match by name or by hash.
    /// </summary>
    private bool IsVerifiedDnsNamesJwtsContainControllerHostname(List<string> verifiedDnsNamesJwts)
    {
        // The hash is compared against the JWT's Hashes list, so a JWT can approve a hostname
        // without naming it in clear text.
        var hostnameHash = Crypto.ComputeSha256Hash(hostname);
        Log.Debug($"Validating Verified DNS Names JWTs for Controller Hostname. Hostname: {hostname}, Hash: {hostnameHash}");

        foreach (var jwt in verifiedDnsNamesJwts)
        {
            var (verifiedNamesJwt, usedDevelopmentKey) = VerifyAndParseVerifiedDnsNamesJwt(jwt);
            if (verifiedNamesJwt != null)
            {
                Log.Debug($"Successfully verified Verified DNS Names JWT. Expiration: {verifiedNamesJwt.Expiration}, " +
                    $"Names: {verifiedNamesJwt.Names.ToArrayString()}, Hashes: {verifiedNamesJwt.Hashes.ToArrayString()}");
                // Expiration is compared with UtcNow, so the JWT contract is expected to hold
                // expiry times in UTC.
                if (verifiedNamesJwt.Expiration < DateTime.UtcNow)
                {
                    Log.Warn("Verified DNS Names JWT is expired. Ignoring it.");
                    continue;
                }

                // A JWT signed with the test key is accepted only if it expires within 7 days. For
                // example, 3 days left is accepted, while 10 days left is skipped with a warning.
                if (usedDevelopmentKey)
                {
                    var duration = verifiedNamesJwt.Expiration - DateTime.UtcNow;
                    if (duration.TotalDays > 7)
                    {
                        Log.Warn("Verified DNS Names JWT is signed by test key and is valid for more than 7 days. Ignoring it.");
                        continue;
                    }
                }

                // Either a plain name match or a hash match is enough, and the name check runs
                // first.
                if (verifiedNamesJwt.Names.Contains(hostname))
                {
                    return true;
                }

                if (verifiedNamesJwt.Hashes.Contains(hostnameHash))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Every authentication flow uses a POST to the given location and builds AuthenticationData
    /// from the reply. Device scripts in the reply may be removed before the data is returned.
    /// </summary>
    private AuthenticationData RequestAuthenticationResponse<TContract>(TContract authenticationContract, AuthorizationHeader authorizationHeader,
        string location, int extraTimeout = 0)
    {
        var authenticationResponse = Request<AuthenticationResponseContract, TContract>("POST:" + location, authenticationContract,
            authorizationHeader, extraTimeout);
        var claimsToken = TokenParser.ParseClaimsToken(authenticationResponse.ClaimsToken);
        var onDemandClaims = authenticationResponse.OnDemandClaims;
        var deviceScriptChecksums = authenticationResponse.DeviceScriptChecksums;

        // Scripts are kept only if the reply has verified DNS names JWTs and one of them covers
        // the hostname. Otherwise, on-demand claims with Command "runScript" are removed and the
        // checksum list is emptied. For example, claims [runScript, other] become [other].
        if (deviceScriptChecksums.Count > 0)
        {
            if (authenticationResponse.VerifiedDnsNamesJwts.Count == 0)
            {
                Log.Warn("Received Device Claim Scripts but no Verified DNS Names. Scripts will be ignored.");
                onDemandClaims = onDemandClaims.Where(claim => claim.Command != "runScript").ToList();
                deviceScriptChecksums = new List<DeviceScriptChecksumContract>();
            }
            else if (!IsVerifiedDnsNamesJwtsContainControllerHostname(authenticationResponse.VerifiedDnsNamesJwts))
            {
                Log.Warn("Verified DNS Names JWTs are invalid or do not contain the Controller Hostname. Scripts will be ignored.");
                onDemandClaims = onDemandClaims.Where(claim => claim.Command != "runScript").ToList();
                deviceScriptChecksums = new List<DeviceScriptChecksumContract>();
            }
        }

        // The filtered claims and checksums are passed on, so callers never see scripts the
        // hostname check rejected.
        return new AuthenticationData(
            claimsToken,
            onDemandClaims,
            deviceScriptChecksums,
            authenticationResponse.OnBoardingCookie,
            authenticationResponse.DnsServers,
            authenticationResponse.DnsSearchDomains,
            authenticationResponse.BlockLocalDnsRequests,
            authenticationResponse.EnforceWindowsNetworkProfileAsDomain,
            authenticationResponse.PasswordWarning,
            authenticationResponse.InactivityTimeoutMinutes,
            authenticationResponse.NetworkInactivityTimeoutEnabled);
    }

    /// <summary>
    /// The POST form sends the user's password in the body. The GET fallback sends only the
    /// provider id, so the password is dropped once _oldController is set.
    /// </summary>
    public IOtpSeed InitializeOtpSeed(ClaimsToken claimsToken, Guid providerId, string password)
    {
        if (_oldController)
        {
            return OldInitializeOtpSeed(claimsToken, providerId);
        }

        Log.Trace();
        var header = CreateAuthorizationHeader(claimsToken);
        try
        {
            var response = Request<OtpInitializationResponseContract, object>(
                "POST:" + UriInitializeOtpSeedPost,
                new OtpInitializeRequestContract
                {
                    UserPassword = password,
                    ProviderId = providerId.ToString()
                },
                header);
            return response.ToSeed();
        }
        catch (HttpNotAllowedException)
        {
            _oldController = true;
            Log.Info("OTP initialization with POST is not supported on this controller. Will try GET.");
            return OldInitializeOtpSeed(claimsToken, providerId);
        }
    }

    private IOtpSeed OldInitializeOtpSeed(ClaimsToken claimsToken, Guid providerId)
    {
        Log.Trace("[InitializeOtpSeed]");
        var header = CreateAuthorizationHeader(claimsToken);
        var response = Request<OtpInitializationResponseContract, object>(
            "GET:" + string.Format(UriInitializeOtpSeedGet, providerId),
            null,
            header);
        return response.ToSeed();
    }

    /// <summary>
    /// claimsToken and onBoardingCookie may be null. Without a claims token, no authorization
    /// header is sent.
    /// </summary>
    public AuthenticationData GetClaimsToken(IdentityProvider provider, DeviceInfo deviceInfo, ClaimsToken claimsToken,
        string onBoardingCookie)
    {
        Log.Debug($"Credentials '{provider}'");
        var contract = provider.CreateAuthenticationContract(deviceInfo);
        // The onboarding cookie is copied onto the provider-built contract before the request is
        // made.
        contract.OnBoardingCookie = onBoardingCookie;

        AuthorizationHeader authorizationHeader = null;

        if (claimsToken != null)
        {
            authorizationHeader = CreateAuthorizationHeader(claimsToken);
        }

        return RequestAuthenticationResponse(contract, authorizationHeader, UriAuthentication);
    }

    public ClaimsToken RefreshClaimsToken(ClaimsToken claimsToken)
    {
        Log.Debug("Refreshing ClaimsToken");

        // Sends the current token as the bearer header with no body, and returns only the new
        // claims token from the reply.
        var authorizationHeader = CreateAuthorizationHeader(claimsToken);

        var authorizedResponse = Request<AuthenticationResponseContract, AuthTokenContract>("GET:" + UriAuthenticationRefresh, null, authorizationHeader);

        return TokenParser.ParseClaimsToken(authorizedResponse.ClaimsToken);
    }

    public AuthorizationData Authorize(ClaimsToken claimsToken, DeviceClaimsToken deviceClaimsToken)
    {
        // Hint for tls handshake
        var extraTimeout = 5;

        try
        {
            // This is the only call that adds the device claims token to the header.
            var authorizationHeader = CreateAuthorizationHeader(claimsToken, deviceClaimsToken);
            var authorizationResponse = Request<AuthorizationResponseContract, AuthTokenContract>("GET:" +  UriAuthorization, null,
                authorizationHeader, extraTimeout);
            return TokenParser.ParseAuthorizationData(authorizationResponse);
        }
        catch (ArgumentNullException)
        {
            /* This is not happening in the REST library nor windows .Net, but Json claims that there is a null key:
             * System.ArgumentNullException: Arg_ParamName_Name(key)
               at System.ThrowHelper.ThrowArgumentNullException(ExceptionArgument argument)
               at System.Text.Json.JsonSerializer.ReadCoreAsObject(Utf8JsonReader& reader, JsonSerializerOptions options, 
            Type type, String propertyName)
            */
            Log.Error("System.Text.Json claims there is a null key. " + deviceClaimsToken);
            // The exception is logged with the device claims token and then rethrown unchanged.
            throw;
        }
    }

    /// <summary>
    /// Sent with no authorization header, because onboarding runs before any claims token exists.
    /// </summary>
    public IOtpSeed InitializeOnBoardingOtpSeed(IdentityProvider provider, DeviceInfo deviceInfo)
    {
        Log.Trace();
        var contract = provider.CreateAuthenticationContract(deviceInfo);
        var response = Request<OtpInitializationResponseContract, LoginContract>("POST:" + UriInitializeOnBoardingOtpSeed, contract);
        return response.ToSeed();
    }

    public AuthenticationData OnBoardWithOtp(IdentityProvider provider, ClaimsToken claimsToken, DeviceInfo deviceInfo, string otp, string onBoardingRadiusState, int extraTimeout)
    {
        Log.Trace();
        var contract = provider.CreateAuthenticationContract(deviceInfo);
        // The onboarding RADIUS state goes with the OTP so the server can continue the same
        // exchange.
        contract.Otp = new OnBoardingOtp { Otp = otp, State = onBoardingRadiusState };

        AuthorizationHeader authorizationHeader = null;
        if (claimsToken != null)
        {
            authorizationHeader = CreateAuthorizationHeader(claimsToken);
        }

        return RequestAuthenticationResponse(contract, authorizationHeader, UriOnBoardingOtpAuthentication, extraTimeout);
    }

    public ClaimsToken GetOtpAuthenticationClaimsToken(ClaimsToken claimsToken, OtpRequestInformation info)
    {
        Log.Debug($"'{info}'");
        var authorizationHeader = CreateAuthorizationHeader(claimsToken);
        OtpContract otpContract;
        // A non-empty State picks RadiusOtpContract, which adds State to the plain OTP fields. A
        // null or empty State sends the plain OtpContract.
        if (!string.IsNullOrEmpty(info.State))
        {
            otpContract = new RadiusOtpContract
            {
                ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                Otp = info.Otp,
                ProviderId = info.RemedyProperties.ProviderId,
                State = info.State
            };
        }
        else
        {
            otpContract = new OtpContract
            {
                ClaimSuffix = info.RemedyProperties.ClaimSuffix,
                Otp = info.Otp,
                ProviderId = info.RemedyProperties.ProviderId
            };
        }

        // info.Timeout becomes the extra timeout. Only the claims token is returned, and the rest
        // of the authentication data is dropped.
        var authenticationData = RequestAuthenticationResponse(otpContract, authorizationHeader, UriOtpAuthentication, info.Timeout);

        return authenticationData.ClaimsToken;
    }

    public ClaimsToken GetEnterPasswordClaimsToken(ClaimsToken claimsToken, EnterPasswordInfo info)
    {
        Log.Debug($"'{info}'");
        var authorizationHeader = CreateAuthorizationHeader(claimsToken);

        // Sends whichever credentials EnterPasswordInfo holds (SAML response, ID token, signed
        // data, password) in one contract.
        var contract = new EnterPasswordContract
        {
            ClaimSuffix = info.RemedyProperties.ClaimSuffix,
            SamlResponse = info.SamlToken,
            IdToken = info.IdToken,
            SignedData = info.SignedData,
            Password = info.Password,
            ProviderId = info.RemedyProperties.ProviderId != Guid.Empty ? info.RemedyProperties.ProviderId.ToString() : null
        };

        var authenticationData = RequestAuthenticationResponse(contract, authorizationHeader, UriEnterPassword);

        return authenticationData.ClaimsToken;
    }

    public string SignVpnCertificate(ClaimsToken claimsToken, string publicKey)
    {
        var header = CreateAuthorizationHeader(claimsToken);
        var contract = new PublicKeyContract
        {
            PublicKey = publicKey
        };
        // Sends the public key for signing and returns the certificate text, or null if the reply
        // is null.
        var certificate = Request<CertificateContract, PublicKeyContract>("POST:" + UriSignCertificate, contract, header);
        return certificate?.Certificate;
    }

    public string GetCaCertificate()
    {
        Log.Debug("Retrieve CaCertificate");
        // Sent without an authorization header, so it works before sign-in.
        var caCertificate = Request<CertificateContract, object>("GET:" + UriCaCertificate, null);
        return caCertificate?.Certificate;
    }

    public string GetNextCaCertificate(ClaimsToken claimsToken)
    {
        Log.Debug("Retrieve next CaCertificate");
        var header = CreateAuthorizationHeader(claimsToken);
        // Unlike the current CA certificate, the next one needs a claims token.
        var caCertificate = Request<CertificateContract, object>("GET:" + UriNextCaCertificate, null, header);
        return caCertificate?.Certificate;
    }

    public ProviderNameObject GetProviderByName(string name)
    {
        try
        {
            // The name is escaped before it is added to the path. A not-found reply returns null,
            // and other errors propagate.
            return Request<ProviderNameObject, object>("GET:" + UriProviderNames + Uri.EscapeDataString(name), null);
        }
        catch (HttpNotFoundException)
        {
            return null;
        }
    }

    public ProviderNameObject GetProviderById(Guid id)
    {
        try
        {
            return Request<ProviderNameObject, object>("GET:" + UriProviderNamesId + Uri.EscapeDataString(id.ToString()), null);
        }
        catch (Exception e) when (e is HttpNotFoundException or IOException)
        {
            return null;
        }
    }

    public List<DeviceScriptFileContract> DownloadScripts(ClaimsToken claimsToken, IEnumerable<string> scriptsToDownload)
    {
        Log.Debug("Downloading scripts");
        var header = CreateAuthorizationHeader(claimsToken);
        // Each name is URL-encoded and repeated as a name parameter. For example, ["a b","c"]
        // gives "?name=a+b&name=c", and an empty sequence leaves "?name=".
        var result = Request<DeviceScriptFilesContract, object>("GET:" + UriDeviceScriptsDownload + "?name=" + string.Join("&name=", scriptsToDownload.Select(WebUtility.UrlEncode)), null, header);
        return result.Data;
    }

    public async Task UploadLogsAsync(ClaimsToken claimsToken, string filePath, string id, string controllerHostname)
    {
        Log.Debug("Uploading logs");
        var header = CreateAuthorizationHeader(claimsToken);
        var location = string.Format(UriUploadLogs, id, controllerHostname);
        // Calls the fetcher's upload directly instead of Request, so a not-acceptable reply is not
        // turned into the version exception.
        await fetcher.UploadAsync(location, filePath, header).ConfigureAwait(false);
    }

    public void Logout(ClaimsToken claimsToken)
    {
        var header = CreateAuthorizationHeader(claimsToken);
        // The reply body is ignored, and the call only throws if the request fails.
        Request<object, object>("POST:" + UriLogout, null, header);
    }
}
