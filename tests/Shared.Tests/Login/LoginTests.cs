using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Client.Platform;
using ControllerStandIn;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Factory;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.Cryptography;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.Login;

/// <summary>
/// LoginLogic and the login handlers as SessionLogicFactory wires them for a session, against
/// the stand-in. Links for the browser reach the test as the web client's UI gets them.
/// </summary>
internal sealed class LoginClient
{
    private readonly LoginLogicFactory _factory;
    private LoginLogic _logic;

    public LoginClient(StandIn standIn, string provider, bool storeCa = false)
    {
        Controller = new ControllerClient(standIn);
        var appConfig = Controller.AppConfig;
        IdentityProvider identityProvider;
        if (storeCa)
        {
            // A session of a stored profile: the CA is kept, the controller not yet asked.
            var profileCreation = new ControllerClient(standIn);
            // Only this throwaway client runs Initialize, so the session's own Controller is not
            // initialized in this branch.
            profileCreation.Initialize(standIn.Pki.CaFingerprint);
            // Kept the way a CA rollover leaves it: the next CA migrated to be the host's CA.
            appConfig.SecureStorage.StoreNextCaCertificate("localhost", profileCreation.Certificates.CaCertificate);
            appConfig.SecureStorage.MigrateNextCaCertificate("localhost", "-", "-");
            identityProvider = new CredentialProvider { Name = provider };
        }
        else
        {
            identityProvider = Controller.Initialize(standIn.Pki.CaFingerprint, provider);
        }

        // openLinksInUi sends links out through OnSendWeblink into Links rather than opening them
        // on this machine.
        var shortcuts = new ShortcutHandler(openLinksInUi: true);
        ActionCenter = new ActionCenter(shortcuts);
        ActionCenter.OnSendWeblink += url => Links.Add(url);
        AppSettings = new AppSettings(new Shared.Client.Logic.Components.Setup.Setup(appConfig.SettingsManager, appConfig.SecureStorage,
            new SessionCollection()));
        var providerHandlerFactory = new ProviderHandlerFactory(appConfig.SecureStorage, new ExternalAuthenticationHandler(shortcuts),
            AppSettings, appConfig.SettingsManager);
        _factory = new LoginLogicFactory(new LoginHandlerFactory(providerHandlerFactory, ActionCenter, AppSettings,
            appConfig.SettingsManager, appConfig.SecureStorage, Controller.LoginApi, appConfig.Fido2Handler), Controller.LoginApi, ActionCenter);
        LoginData = new LoginData { ControllerUrl = Controller.Url, IdentityProvider = identityProvider };
        // The first sign-in is created with the UI refusing automatic sign-in; SignInAgain is
        // where it is allowed.
        _logic = _factory.Create(LoginData, () => false);
    }

    /// <summary>
    /// A new sign-in of the session, as after a restart; the UI allows automatic sign-in.
    /// </summary>
    public void SignInAgain()
    {
        _logic = _factory.Create(LoginData, () => true);
    }

    public ControllerClient Controller { get; }
    public ActionCenter ActionCenter { get; }
    public AppSettings AppSettings { get; }
    public LoginData LoginData { get; }
    public List<string> Links { get; } = new();

    /// <summary>
    /// Runs one pass of the login logic at the current time since start; true means the login has
    /// completed.
    /// </summary>
    public Task<bool> TickAsync() => _logic.ProcessAsync(null, false, Time.GetTimeInSecondsSinceStart());

    /// <summary>
    /// Single throws unless exactly one pending action of type T exists, so every call also asserts
    /// that.
    /// </summary>
    public T Action<T>() => ActionCenter.GetPendingConsumerActions().OfType<T>().Single();

    /// <summary>
    /// Ticks the way the session loop does until the login is done or the condition holds.
    /// </summary>
    public async Task<bool> RunAsync(Func<bool>? until = null)
    {
        // Allows at most 200 ticks with 50 ms pauses, which is about 10 seconds plus the ticks'
        // own time, before giving up with a TimeoutException.
        for (var i = 0; i < 200; i++)
        {
            if (await TickAsync())
            {
                return true;
            }
            // The condition is checked only after a tick that did not finish the login, so a login
            // that completes first still returns true.
            if (until?.Invoke() == true)
            {
                return false;
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("The login did not settle.");
    }

    public async Task<bool> SubmitAsync<T>(Action<T> fill) where T : LoginAction
    {
        var action = Action<T>();
        fill(action);
        await action.SubmitWithLinksAsync();
        // Returns once the action stops processing or leaves the pending list; the result is true
        // only if a tick reported the login complete.
        return await RunAsync(() => !action.Processing || !ActionCenter.GetPendingConsumerActions().Contains(action));
    }
}

/// <summary>
/// A user at a browser: fills the sign-in form, then follows redirects and self-posting forms, as
/// the page says.
/// </summary>
internal static class Browser
{
    public static async Task<HttpResponseMessage> SignInAsync(StandIn standIn, string url, string username, string password)
    {
        // Redirects are handled by hand in the loop, so each response's status and page can be
        // inspected.
        using var handler = new HttpClientHandler { AllowAutoRedirect = false };
        handler.ServerCertificateCustomValidationCallback = (_, certificate, _, _) =>
        {
            using var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(standIn.Pki.Ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(certificate!);
        };
        using var client = new HttpClient(handler);
        var response = await client.GetAsync(url);
        // The username and password go out with the first form that is posted, together with that
        // form's hidden inputs.
        var fields = new Dictionary<string, string> { ["username"] = username, ["password"] = password };
        while (true)
        {
            var page = await response.Content.ReadAsStringAsync();
            // Only a post form of exactly this shape is recognised; its action may be relative.
            var form = Regex.Match(page, "<form method=\"post\" action=\"([^\"]*)\"");
            // Only a 302 is followed. Any other status without a matching form ends the loop and
            // is returned, which the tests expect to be a 200.
            if (response.StatusCode == HttpStatusCode.Redirect)
            {
                response = await client.GetAsync(response.Headers.Location);
            }
            else if (form.Success)
            {
                foreach (Match input in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" value=\"([^\"]*)\">"))
                {
                    // Hidden fields overwrite entries of the same name, and both names and values
                    // are HTML-decoded.
                    fields[WebUtility.HtmlDecode(input.Groups[1].Value)] = WebUtility.HtmlDecode(input.Groups[2].Value);
                }
                // The action is resolved against the URI of the request that produced this page,
                // so a relative action still works after redirects.
                response = await client.PostAsync(new Uri(response.RequestMessage!.RequestUri!, WebUtility.HtmlDecode(form.Groups[1].Value)),
                    new FormUrlEncodedContent(fields));
                // Later forms post only their own hidden fields, so the credentials are sent once.
                fields = new Dictionary<string, string>();
            }
            else
            {
                return response;
            }
        }
    }
}

/// <summary>
/// Tests in this collection never run alongside other collections.
/// </summary>
[CollectionDefinition("Login", DisableParallelization = true)]
public class LoginCollection;

[Collection("Login")]
public class LoginTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    private readonly StandIn _standIn = fixture.StandIn;

    /// <summary>
    /// As the UI's loginCredentials fills it.
    /// </summary>
    private static void Fill(CredentialsLoginAction action, string username, string password)
    {
        // The password is handed over as UTF-8 bytes, as the UI hands it over.
        action.Username = username;
        action.Password = new SecureBytes(System.Text.Encoding.UTF8.GetBytes(password));
        action.UseStoredCredentials = false;
    }

    [Fact]
    public async Task CredentialsLoginShowsAWrongPasswordThenSignsIn()
    {
        var client = new LoginClient(_standIn, "local");
        // Runs until the first prompt appears; the result is false because the login is not done
        // yet.
        Assert.False(await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0));

        Assert.False(await client.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "alice", "wrong")));
        // A wrong password leaves the same credentials action pending, with the generic
        // authentication-failed message.
        Assert.Equal(new AuthenticationDisplayMessages().AuthenticationFailed, client.Action<CredentialsLoginAction>().ErrorMessage?.Message);

        var ok = await client.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "alice", "alice-password"));
        // If this assertion fails, it shows the pending credentials action's error message, if
        // there is one.
        Assert.True(ok, client.ActionCenter.GetPendingConsumerActions().OfType<CredentialsLoginAction>().FirstOrDefault()?.ErrorMessage?.Message);
        Assert.Equal("alice", client.Controller.Tokens.ClaimsToken.Info.Username);
        Assert.NotNull(client.Controller.Certificates.VpnCertificate);
        Assert.Empty(client.ActionCenter.GetPendingConsumerActions());
    }

    [Fact]
    public async Task OnBoardingAsksForTheEnrolledCodeAndRefusesAWrongOne()
    {
        var client = new LoginClient(_standIn, "local");
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        // For bob the correct password does not finish the login: it stops at an on-boarding step.
        Assert.False(await client.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "bob", "bob-password")));

        var onboarding = client.Action<OnboardingOtpLoginAction>();
        Assert.Equal("Secret", onboarding.OtpType);
        Assert.Contains("secret=JBFHX9CSUMMI2IFV", onboarding.OtpAuthUrl);
        // A code known to be wrong is sent. If the current code were "000000", "111111" is sent
        // instead, so the wrong answer never matches by chance.
        var code = Totp.Code("JBFHX9CSUMMI2IFV", DateTimeOffset.UtcNow);
        Assert.False(await client.SubmitAsync<OnboardingOtpLoginAction>(a => a.Otp = code == "000000" ? "111111" : "000000"));
        Assert.Equal(I18NHelper.Localize("DisplayMessages.InvalidOtp"), client.Action<OnboardingOtpLoginAction>().ErrorMessage?.Message);

        // For the right answer, a fresh code is computed at submission time.
        Assert.True(await client.SubmitAsync<OnboardingOtpLoginAction>(a => a.Otp = Totp.Code("JBFHX9CSUMMI2IFV", DateTimeOffset.UtcNow)));
        Assert.Equal("bob", client.Controller.Tokens.ClaimsToken.Info.Username);
    }

    /// <summary>
    /// henry's on-boarding asks for a FIDO2 authenticator; this machine has none, and going back
    /// leads to the sign-in again, also while an answer waits to be checked.
    /// </summary>
    [Fact]
    public async Task Fido2OnBoardingEndsInTheMissingAuthenticatorMessage()
    {
        var client = new LoginClient(_standIn, "local");
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        Assert.False(await client.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "henry", "henry-password")));
        Assert.Equal("Fido2", client.Action<OnboardingOtpLoginAction>().OtpType);

        // With no authenticator on this machine, an empty answer ends in the unsupported-platform
        // message.
        Assert.False(await client.SubmitAsync<OnboardingOtpLoginAction>(a => a.Otp = null));
        Assert.Equal(I18NHelper.Localize("DisplayMessages.FIDO2UnsupportedPlatform"), client.Action<OnboardingOtpLoginAction>().ErrorMessage?.Message);

        var action = client.Action<OnboardingOtpLoginAction>();
        // The action is submitted again and cancelled before any tick checks it, and this must
        // still lead back to a credentials prompt.
        await action.SubmitWithLinksAsync();
        await action.CancelAsync();
        Assert.False(await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any()));
    }

    [Fact]
    public async Task SamlLoginFollowsTheSignInPageBackToTheListener()
    {
        var client = new LoginClient(_standIn, "corp-saml");
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        // Submitting the external action starts the browser flow; its link arrives through
        // OnSendWeblink in Links.
        Assert.False(await client.SubmitAsync<ExternalLoginAction>(_ => { }));
        Assert.True(client.Action<ExternalLoginAction>().LoginInProgress);

        var link = Assert.Single(client.Links);
        // The browser follows redirects and post forms until a response that has neither, which is
        // expected to be a 200.
        Assert.Equal(HttpStatusCode.OK, (await Browser.SignInAsync(_standIn, link, "carol", "carol-password")).StatusCode);
        // There is no condition here, so only a completed login ends this run.
        Assert.True(await client.RunAsync());
        Assert.Equal("carol", client.Controller.Tokens.ClaimsToken.Info.Username);
    }

    [Fact]
    public async Task OidcLoginExchangesTheCodeAndKeepsTheRefreshToken()
    {
        var client = new LoginClient(_standIn, "corp-oidc");
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        Assert.False(await client.SubmitAsync<ExternalLoginAction>(_ => { }));

        var link = Assert.Single(client.Links);
        // The authorization link carries a PKCE challenge with method S256.
        Assert.Contains("code_challenge_method=S256", link);
        Assert.Equal(HttpStatusCode.OK, (await Browser.SignInAsync(_standIn, link, "dave", "dave-password")).StatusCode);
        Assert.True(await client.RunAsync());
        Assert.Equal("dave", client.Controller.Tokens.ClaimsToken.Info.Username);
        // The refresh token is kept in secure storage under the provider's name and holds the
        // user's name.
        Assert.Contains("\"dave\"", client.Controller.AppConfig.SecureStorage.FetchOidcRefreshToken("corp-oidc"));

        // Signing in again with automatic sign-in on uses the refresh token, without the browser.
        client.AppSettings.AutoSaml = true;
        client.SignInAgain();
        Assert.True(await client.RunAsync());
        // This is still the single link from the first sign-in, so the second sign-in used no
        // browser.
        Assert.Single(client.Links);
    }

    [Fact]
    public async Task CertificateLoginAsksForThePinAndSignsIn()
    {
        var client = new LoginClient(_standIn, "corp-cert");
        using (var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }))
        {
            // The admin endpoint issues a PKCS#12 file for frank with PIN 1234. Written into the
            // certificates folder, it becomes the single certificate the login action lists.
            var p12 = await (await http.PostAsJsonAsync($"https://localhost:{_standIn.Port}/admin/user-certificate",
                new { username = "frank", pin = "1234" })).Content.ReadAsByteArrayAsync();
            Directory.CreateDirectory(client.Controller.AppConfig.SettingsManager.CertificatesPath);
            await File.WriteAllBytesAsync(Path.Combine(client.Controller.AppConfig.SettingsManager.CertificatesPath, "frank.p12"), p12);
        }
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        var thumbprint = Assert.Single(client.Action<CertificateLoginAction>().Certificates).Id;

        // Choosing the certificate alone does not sign in; the action asks for its PIN next.
        Assert.False(await client.SubmitAsync<CertificateLoginAction>(a => a.SetCertificateThumbprint(thumbprint)));
        Assert.True(client.Action<CertificateLoginAction>().ShowPinUi);
        // 9999 is not the PIN set above, so the invalid-PIN message shows.
        Assert.False(await client.SubmitAsync<CertificateLoginAction>(a => a.Pin = new NetworkCredential("", "9999").SecurePassword));
        Assert.Equal(DisplayMessages.InvalidCertificatePinError, client.Action<CertificateLoginAction>().ErrorMessage?.Message);

        Assert.True(await client.SubmitAsync<CertificateLoginAction>(a => a.Pin = new NetworkCredential("", "1234").SecurePassword));
        Assert.Equal("frank", client.Controller.Tokens.ClaimsToken.Info.Username);
    }

    [Fact]
    public async Task LicenseLimitAndUnknownProviderShowTheirErrors()
    {
        await using var fixture402 = new StandInWithOptions("--licenses", "0");
        var client = new LoginClient(fixture402.StandIn, "local");
        await client.RunAsync(() => client.ActionCenter.GetPendingConsumerActions().Count > 0);
        Assert.False(await client.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "alice", "alice-password")));
        Assert.Equal(402, client.Action<CredentialsLoginAction>().ErrorMessage?.Code);

        // With storeCa, the provider "gone" is never checked against the controller, so it is
        // refused only at sign-in.
        var gone = new LoginClient(_standIn, "gone", storeCa: true);
        await gone.RunAsync(() => gone.ActionCenter.GetPendingConsumerActions().Count > 0);
        Assert.False(await gone.SubmitAsync<CredentialsLoginAction>(a => Fill(a, "alice", "alice-password")));
        Assert.Equal(I18NHelper.Localize("DisplayMessages.InvalidIdentityProvider"), gone.Action<CredentialsLoginAction>().ErrorMessage?.Message);
    }
}

internal sealed class StandInWithOptions : IAsyncDisposable
{
    /// <summary>
    /// Each instance gets a new temporary data folder and port 0, with the given options appended.
    /// The constructor blocks on StartAsync because a constructor cannot await.
    /// </summary>
    public StandInWithOptions(params string[] options)
    {
        StandIn = StandIn.StartAsync(["--data", Directory.CreateTempSubdirectory().FullName, "--port", "0", .. options]).GetAwaiter().GetResult();
    }

    public StandIn StandIn { get; }

    public ValueTask DisposeAsync() => StandIn.App.DisposeAsync();
}
