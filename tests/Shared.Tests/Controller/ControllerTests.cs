using System.Security.Cryptography.X509Certificates;
using System.Text;
using Client;
using ControllerStandIn;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using CertificateProvider = Shared.Client.Logic.Provider.CertificateProvider;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Http.Exceptions;
using Xunit;

namespace Shared.Tests.Controller;

public sealed class StandInFixture : IAsyncLifetime
{
    public StandIn StandIn { get; private set; } = null!;

    /// <summary>
    /// Each run gets a fresh temporary data folder. ControllerClient builds its URL from
    /// StandIn.Port, not from the port argument given here.
    /// </summary>
    public async Task InitializeAsync() =>
        StandIn = await StandIn.StartAsync(["--data", Directory.CreateTempSubdirectory().FullName, "--port", "0"]);

    public Task DisposeAsync() => StandIn.App.DisposeAsync().AsTask();
}

/// <summary>
/// The controller client as SessionLogicFactory wires it, with this machine's platform classes,
/// against the stand-in.
/// </summary>
internal sealed class ControllerClient
{
    public ControllerClient(StandIn standIn)
    {
        Url = new ControllerUrl(new Uri($"https://localhost:{standIn.Port}/"));
        // The client gets its own new temporary data folder, so its storage holds nothing from an
        // earlier client.
        var options = ClientOptions.Parse(["--port", "0", "--data", Directory.CreateTempSubdirectory().FullName]);
        AppConfig = ClientStart.CreateAppConfiguration(options);
        var setup = new Setup(AppConfig.SettingsManager, AppConfig.SecureStorage, new SessionCollection());
        // Tokens is set by its initializer before this body runs. The same TokenProvider therefore
        // goes to Certificates, Api and LoginApi, and whatever a login stores is read back through
        // these properties.
        Certificates = new CertificateProvider(AppConfig.SecureStorage, Tokens);
        DeviceClaims = AppConfig.CreateDeviceClaimsHandler(setup, AppConfig, ClientType.Full);
        Api = new ControllerApi(AppConfig.SecureStorage, AppConfig.SystemInformationProvider, Certificates, Tokens, setup,
            DeviceClaims, new OverrideSrcIpProvider(),
            AppConfig.SettingsManager.TimeoutSettings.ConnectionTimeout);
        LoginApi = new ControllerLoginApi(Api, Certificates, AppConfig.SecureStorage, Tokens, AppConfig.SettingsManager.ProtectionProfileMode);
    }

    public ControllerUrl Url { get; }
    public AppConfiguration AppConfig { get; }
    public TokenProvider Tokens { get; } = new();
    public CertificateProvider Certificates { get; }
    public DeviceClaimsHandler DeviceClaims { get; }
    public ControllerApi Api { get; }
    public ControllerLoginApi LoginApi { get; }

    public IdentityProvider Initialize(string? caFingerprint, string provider = "local")
    {
        // Only the identity provider for the named provider is kept; the other outputs of
        // InitializeController are discarded.
        LoginApi.InitializeController(Url, caFingerprint, provider, null, out var identityProvider, out _, out _);
        return identityProvider;
    }

    public LoginData Prepare(StandIn standIn, string username, string password)
    {
        var provider = (CredentialProvider)Initialize(standIn.Pki.CaFingerprint);
        provider.Credentials = new Credentials(username, new SecureBytes(Encoding.UTF8.GetBytes(password)));
        return new LoginData { ControllerUrl = Url, IdentityProvider = provider };
    }

    public async Task<LoginData> LoginAsync(StandIn standIn, string username, string password)
    {
        var loginData = Prepare(standIn, username, password);
        await LoginApi.LoginAsync(loginData, new WrongPasswordMessages());
        return loginData;
    }
}

/// <summary>
/// Supplies the exact text a failed authentication reports, so
/// WrongPasswordFailsAuthenticationAndKeepsNoTokens can match the error message.
/// </summary>
internal sealed class WrongPasswordMessages : AuthenticationDisplayMessages
{
    public override string AuthenticationFailed => "wrong username or password";
}

public class ControllerTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    private readonly StandIn _standIn = fixture.StandIn;

    [Fact]
    public void CaFetchIsPinnedByTheLinkFingerprint()
    {
        var client = new ControllerClient(_standIn);
        var provider = client.Initialize(_standIn.Pki.CaFingerprint.ToUpperInvariant());
        Assert.Equal("local", Assert.IsType<CredentialProvider>(provider).Name);
        Assert.Equal(_standIn.Pki.CaFingerprint, client.Certificates.CaCertificate.GetSha256ThumbprintLower());

        // Neither of these fingerprints pins the CA. Each gives the invalid-certificate message
        // and leaves the controller uninitialized.
        foreach (var fingerprint in new[] { new string('0', 64), null })
        {
            var other = new ControllerClient(_standIn);
            var error = Assert.Throws<ErrorMessageException>(() => other.Initialize(fingerprint));
            Assert.Equal(DisplayMessages.InvalidCertificateError, error.Message);
            Assert.False(other.LoginApi.IsControllerInitialized());
        }
    }

    [Fact]
    public async Task CredentialsLoginGetsClaimsTokenEntitlementsAndVpnCertificate()
    {
        var client = new ControllerClient(_standIn);
        await client.LoginAsync(_standIn, "alice", "alice-password");

        Assert.Equal("alice", client.Tokens.ClaimsToken.Info.Username);
        Assert.Equal(["Headquarters", "Branch"], client.Tokens.AuthorizationData.Tokens.Select(token => token.SiteInfo.Name));
        Assert.All(client.Tokens.AuthorizationData.Tokens, token => Assert.Equal(client.Tokens.ClaimsToken.Info.TokenId,
            Jwt(token.Raw)["claimsTokenId"]));
        // The VPN certificate is kept as a base64 PKCS#12 without a password, so it loads back
        // with its private key.
        using var vpnCertificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(client.Certificates.VpnCertificate), null);
        Assert.True(vpnCertificate.HasPrivateKey);
        Assert.Equal(_standIn.Pki.Ca.Subject, vpnCertificate.Issuer);
        // Subject separates its parts with ", " while the token's distinguished name has no space,
        // hence the Replace.
        Assert.Equal(client.Tokens.ClaimsToken.Info.DistinguishedName, vpnCertificate.Subject.Replace(", ", ","));
    }

    [Fact]
    public async Task WrongPasswordFailsAuthenticationAndKeepsNoTokens()
    {
        var client = new ControllerClient(_standIn);
        var error = await Assert.ThrowsAsync<ErrorMessageException>(() => client.LoginAsync(_standIn, "alice", "guess"));
        Assert.Equal("wrong username or password", error.Message);
        // A failed login stores no claims token.
        Assert.Null(client.Tokens.ClaimsToken);
    }

    [Fact]
    public async Task AnotherApiVersionIsIncompatible()
    {
        var newer = await StandIn.StartAsync(["--data", Directory.CreateTempSubdirectory().FullName, "--port", "0", "--api-version", "5"]);
        await using var _ = newer.App;
        var client = new ControllerClient(newer);

        // The client reports the server's range as 5 to 5. Initialize turns the mismatch into the
        // localized ApiIncompatibleError text.
        var incompatible = Assert.Throws<ControllerApiVersionIncompatibleException>(() => client.Api.GetCaCertificate(client.Url));
        Assert.Equal((5, 5), (incompatible.MinVersion, incompatible.MaxVersion));
        var error = Assert.Throws<ErrorMessageException>(() => client.Initialize(newer.Pki.CaFingerprint));
        Assert.Equal(I18NHelper.Localize("DisplayMessages.ApiIncompatibleError"), error.Message);
    }

    /// <summary>
    /// bob must enrol: his login asks for OTP, the seed carries his secret, a wrong code is
    /// refused, the right one logs him in, and the on-boarding cookie spares the next login the OTP.
    /// </summary>
    [Fact]
    public async Task OnBoardingWithOtpLogsInAndRemembersTheDevice()
    {
        var client = new ControllerClient(_standIn);
        var loginData = client.Prepare(_standIn, "bob", "bob-password");
        // bob's first login does not complete. It stops with OnBoardingOtpException naming him.
        var otpRequired = await Assert.ThrowsAsync<OnBoardingOtpException>(() => client.LoginApi.LoginAsync(loginData, new WrongPasswordMessages()));
        Assert.Equal("bob", otpRequired.Username);

        var seed = Assert.IsType<SecretOtp>(client.LoginApi.InitializeOnBoardingOtpSeed());
        loginData.OnBoardingOtpSeed = seed;
        // A TOTP code computed for five minutes from now does not match the current one, so the
        // controller refuses it; the refusal text is in ExtraErrorMessage.
        var wrong = await Assert.ThrowsAsync<ErrorMessageException>(() =>
            client.LoginApi.LoginWithOnBoardingOtpAsync(loginData, Totp.Code(seed.Secret, DateTimeOffset.UtcNow.AddMinutes(5)), () => false));
        Assert.Equal("The one-time password is not valid.", wrong.ExtraErrorMessage.Message);

        await client.LoginApi.LoginWithOnBoardingOtpAsync(loginData, Totp.Code(seed.Secret, DateTimeOffset.UtcNow), () => false);
        Assert.Equal("bob", client.Tokens.ClaimsToken.Info.Username);
        Assert.NotNull(client.Certificates.VpnCertificate);

        client.LoginApi.CleanUp();
        // After CleanUp, a plain password login succeeds without OnBoardingOtpException, which
        // shows the device is remembered.
        await client.LoginAsync(_standIn, "bob", "bob-password");
        Assert.Equal("bob", client.Tokens.ClaimsToken.Info.Username);
    }

    /// <summary>
    /// ControllerLogic refreshes a claims token the gateway reported as needing it, and then the
    /// entitlement tokens for it; leaving the session logs out, after which the controller refuses
    /// the token.
    /// </summary>
    [Fact]
    public async Task ControllerLogicRefreshesTokensAndLogsOut()
    {
        var client = new ControllerClient(_standIn);
        var loginData = await client.LoginAsync(_standIn, "alice", "alice-password");
        // The logic shares the client's Api, Tokens and Certificates, so the tokens it refreshes
        // show up in client.Tokens.
        var logic = new ControllerLogic(client.Url, loginData.IdentityProvider, client.Api, null!, client.Tokens, client.Certificates,
            new SiteStatusProvider(client.Url, client.Tokens, client.Certificates, new OverrideSrcIpProvider(), false), 3600);
        var claimsToken = client.Tokens.ClaimsToken;
        var entitlementToken = client.Tokens.AuthorizationData.Tokens[0];

        // This marks the current claims token for refresh by its id and returns true; the next
        // ProcessAsync then fetches a replacement.
        Assert.True(client.Tokens.RefreshClaimsToken(claimsToken.Info.TokenId));
        await logic.ProcessAsync(Time.GetTimeInSecondsSinceStart());

        // The new claims token has a new id but the same distinguished name. The first entitlement
        // token is reissued too: it carries the new claims token id and has a new id of its own.
        Assert.NotEqual(claimsToken.Info.TokenId, client.Tokens.ClaimsToken.Info.TokenId);
        Assert.Equal(claimsToken.Info.DistinguishedName, client.Tokens.ClaimsToken.Info.DistinguishedName);
        Assert.Equal(client.Tokens.ClaimsToken.Info.TokenId, Jwt(client.Tokens.AuthorizationData.Tokens[0].Raw)["claimsTokenId"]);
        Assert.NotEqual(entitlementToken.TokenInfo.TokenId, client.Tokens.AuthorizationData.Tokens[0].TokenInfo.TokenId);

        // Disposing the logic logs out and leaves the Api uninitialized. Once the Api is
        // initialized again with the same CA, the old token's refresh gets an HTTP 401.
        await logic.DisposeAsync();
        Assert.False(client.Api.IsInitialized);
        client.Api.Initialize(client.Url, client.Certificates.CaCertificate);
        Assert.Throws<HttpUnauthorizedException>(() => client.Api.RefreshClaimsToken());
    }

    /// <summary>
    /// Decodes the payload, the second dot-separated part of the token, from base64url JSON without
    /// checking the signature. Each claim is rendered with JsonElement.ToString, so string claims
    /// come back without quotes.
    /// </summary>
    private static Dictionary<string, string> Jwt(string token) =>
        System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(
                System.Buffers.Text.Base64Url.DecodeFromChars(token.Split('.')[1]))!
            .ToDictionary(entry => entry.Key, entry => entry.Value.ToString());
}
