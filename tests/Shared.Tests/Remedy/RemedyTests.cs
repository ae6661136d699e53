using System.Buffers.Text;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Client.Platform;
using ControllerStandIn;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Factory;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Factory;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.Remedy;

/// <summary>
/// The prompts of a logged-in session as ConnectedLogicFactory builds them, against the controller
/// stand-in. Gateway requests arrive through the control channel's RPC service, answers as the UI's
/// contract logics give them (fill the action, submit), and the logic runs its passes.
/// </summary>
internal sealed class PromptSession
{
    /// <summary>
    /// Everything shares one ControllerClient, so tokens renewed or claims earned through a prompt
    /// are visible to Claims and to the tests.
    /// </summary>
    public PromptSession(ControllerClient client, LoginData loginData)
    {
        Client = client;
        LoginData = loginData;
        var appConfig = client.AppConfig;
        // Links go to the UI, as in the web client, whatever this machine could open.
        Actions = new ActionCenter(new ShortcutHandler(openLinksInUi: true));
        // The provider handlers get an AppSettings of their own over the same settings manager and
        // secure storage.
        var providers = new ProviderHandlerFactory(appConfig.SecureStorage, appConfig.ExternalAuthenticationHandler,
            new AppSettings(new Setup(appConfig.SettingsManager, appConfig.SecureStorage, new SessionCollection())), appConfig.SettingsManager);
        Factory = new ConnectedLogicFactory(client.Tokens, client.Certificates, client.Api, client.DeviceClaims, Actions, appConfig, null!,
            providers, new SessionDetailsHandler(), null!, new OverrideSrcIpProvider());
        // Every prompt of this session goes through this one life-cycle logic; Gateway below feeds
        // it the gateway's requests.
        Logic = Factory.CreateUserActionLifeCycleLogic(loginData);
        // The tests call this RPC service in the gateway's place. Its requests become actions in
        // Actions through Logic, and log packages go through LogPackageHandler and the controller
        // API.
        Gateway = new ControlChannelClientRpcService(new ControlChannelFactory(1, "Headquarters", "headquarters-gateway", "test", null!, Logic,
            null!, client.Tokens, null!, new LogPackageHandler(appConfig.SettingsManager, appConfig.SystemInformationProvider), client.Api));
    }

    public ControllerClient Client { get; }
    public LoginData LoginData { get; }
    public ActionCenter Actions { get; }
    public ConnectedLogicFactory Factory { get; }
    public UserActionLifeCycleLogic Logic { get; }
    public ControlChannelClientRpcService Gateway { get; }

    public static async Task<PromptSession> LogInAsync(StandIn standIn, string username)
    {
        var client = new ControllerClient(standIn);
        // The password is derived from the username; for example, "alice" signs in with
        // "alice-password".
        return new PromptSession(client, await client.LoginAsync(standIn, username, username + "-password"));
    }

    /// <summary>
    /// bob enrols his authenticator first, as his login asks.
    /// </summary>
    public static async Task<PromptSession> LogInBobAsync(StandIn standIn)
    {
        var client = new ControllerClient(standIn);
        var loginData = client.Prepare(standIn, "bob", "bob-password");
        // bob's first login must fail with the on-boarding exception. The seed is then initialized
        // and the login finished with a current code.
        await Assert.ThrowsAsync<Shared.Client.Logic.Exceptions.OnBoardingOtpException>(() =>
            client.LoginApi.LoginAsync(loginData, new WrongPasswordMessages()));
        loginData.OnBoardingOtpSeed = client.LoginApi.InitializeOnBoardingOtpSeed();
        await client.LoginApi.LoginWithOnBoardingOtpAsync(loginData, BobCode(), () => false);
        return new PromptSession(client, loginData);
    }

    /// <summary>
    /// Gives the current code for bob's enrolled secret. It changes with the time step, so it is
    /// computed each time it is needed.
    /// </summary>
    public static string BobCode() => Totp.Code("JBSWY3DPEHPK3PXP", DateTimeOffset.UtcNow);

    /// <summary>
    /// Builds a gateway remedy request. The action identifier becomes the prompt's id, the claim
    /// suffix names the claim a correct answer adds, and the provider id is derived from the
    /// provider name, "local" by default.
    /// </summary>
    public static JsonNode Remedy(string id, string claimSuffix, string provider = "local") => new JsonObject
    {
        ["message"] = $"Prompt {id}", ["claimSuffix"] = claimSuffix, ["actionIdentifier"] = id,
        ["providerId"] = UserDirectory.ProviderId(provider).ToString(), ["displayName"] = "Finance"
    };

    /// <summary>
    /// Runs the logic's passes until the condition holds.
    /// </summary>
    public async Task RunUntilAsync(Func<bool> condition, Func<Task>? pass = null)
    {
        // The wait is 15 seconds in all. The deadline is checked before each pass, so a condition
        // that never holds fails the test with the message below instead of hanging.
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "The prompt did not get there in time.");
            await Logic.ProcessAsync();
            if (pass != null)
            {
                // Runs an extra pass after the logic's own, such as a controller-logic pass, for
                // prompts that depend on it.
                await pass();
            }
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// Returns null when no action has this id or the action is of another type.
    /// </summary>
    public T? Pending<T>(string id) where T : class, IUserAction => Actions.GetUserActionFromId(id) as T;

    /// <summary>
    /// Answers the prompt and waits until it is ready for the user again: showing an error, the
    /// check mark, or gone.
    /// </summary>
    public async Task<T> AnswerAsync<T>(string id, Action<T> fill, Func<Task>? pass = null) where T : class, IUserAction
    {
        // The action must be a T or derive from it.
        var action = Assert.IsType<T>(Actions.GetUserActionFromId(id), false);
        // The error is cleared first, so an error left from an earlier answer cannot pass for the
        // result of this one.
        action.ErrorMessage = null;
        fill(action);
        await action.SubmitAsync();
        // Waits until the answer is checked or the prompt has gone. The same action is returned,
        // so its error or check mark can be inspected.
        await RunUntilAsync(() => !action.Processing || Pending<T>(id) == null, pass);
        return action;
    }

    public List<string> Claims()
    {
        // The claims token is a JWT: its second dot-separated part is the base64url payload, whose
        // "claims" array holds the claim names.
        var payload = JsonNode.Parse(Base64Url.DecodeFromChars(Client.Tokens.ClaimsToken.Token.Split('.')[1]))!;
        return payload["claims"]!.AsArray().Select(claim => (string)claim!).ToList();
    }
}

public class RemedyTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    private readonly StandIn _standIn = fixture.StandIn;

    [Fact]
    public async Task OtpRemedyShowsAWrongCodeAndEarnsItsClaimWithTheRightOne()
    {
        var session = await PromptSession.LogInBobAsync(_standIn);
        // The remedy names the claim suffix "mfa", which only a correct code adds to the claims
        // token.
        await session.Gateway.OtpAuthenticationAsync(PromptSession.Remedy("otp-1", "mfa"));
        // The other site's gateway asks the same: still one prompt.
        await session.Gateway.OtpAuthenticationAsync(PromptSession.Remedy("otp-1", "mfa"));
        var prompt = Assert.Single(session.Actions.GetPendingConsumerActions().OfType<OtpAction>());
        // The prompt's text and source come from the request's message and displayName.
        Assert.Equal(("Prompt otp-1", "Finance"), (prompt.Message, prompt.Source));

        // A fixed wrong code shows the InvalidOtp message and adds no claim.
        await session.AnswerAsync<OtpAction>("otp-1", action => action.Otp = "000000");
        Assert.Equal(I18NHelper.Localize("DisplayMessages.InvalidOtp"), prompt.ErrorMessage?.Message);
        Assert.DoesNotContain("mfa", session.Claims());

        await session.AnswerAsync<OtpAction>("otp-1", action => action.Otp = PromptSession.BobCode());
        Assert.True(prompt.ShowSuccessfulCheck);
        Assert.Null(prompt.ErrorMessage);
        Assert.Contains("mfa", session.Claims());
        // After the check mark, a later pass takes the prompt down.
        await session.RunUntilAsync(() => session.Pending<OtpAction>("otp-1") == null);
    }

    /// <summary>
    /// The controller asks bob for his second factor again when his claims token is renewed: the
    /// prompt comes up in front, and the right code renews the sign-in.
    /// </summary>
    [Fact]
    public async Task MfaRenewalAsksForTheSecondFactorWhenTheControllerWantsIt()
    {
        var session = await PromptSession.LogInBobAsync(_standIn);
        var client = session.Client;
        // The controller no longer knows this device (its on-boarding cookie is gone).
        void ForgetDevice() => client.AppConfig.SecureStorage.StoreOnBoardingCookie(ControllerOnBoarding.DistinguishedOnBoardingCookieKey(
            client.Certificates.CaCertificate, session.LoginData.IdentityProvider, client.AppConfig.SystemInformationProvider.DeviceInfo), null);
        ForgetDevice();
        // A controller logic of its own, driven by the passes below, performs the renewal that
        // raises the prompt.
        var controller = session.Factory.CreateControllerLogic(session.LoginData, session.Logic, session.Factory.CreateSiteStatusProvider(session.LoginData));
        var tokenId = client.Tokens.ClaimsToken.Info.TokenId;
        // With 0, the current claims token counts as expired, so the next controller pass renews
        // it.
        client.Tokens.UpdateTokenId(tokenId, 0);

        // Waits for the prompt with the fixed id "mfa-renewal" until it is idle, with a controller
        // pass after each logic pass.
        await session.RunUntilAsync(() => session.Pending<OtpAction>("mfa-renewal") is { Processing: false },
            () => controller.ProcessAsync(Time.GetTimeInSecondsSinceStart()));
        var prompt = session.Pending<OtpAction>("mfa-renewal")!;
        // The renewal prompt is prioritized over other prompts.
        Assert.True(prompt.Prioritized);

        await session.AnswerAsync<OtpAction>("mfa-renewal", action => action.Otp = PromptSession.BobCode());
        Assert.True(prompt.ShowSuccessfulCheck);
        // A renewed sign-in shows as a new token id.
        Assert.NotEqual(tokenId, client.Tokens.ClaimsToken.Info.TokenId);

        // The next renewal tries the code that worked before it prompts.
        await session.RunUntilAsync(() => session.Pending<OtpAction>("mfa-renewal") == null);
        ForgetDevice();
        tokenId = client.Tokens.ClaimsToken.Info.TokenId;
        client.Tokens.UpdateTokenId(tokenId, 0);
        // This time the token id changes with no renewal prompt left pending.
        await session.RunUntilAsync(() => client.Tokens.ClaimsToken.Info.TokenId != tokenId,
            () => controller.ProcessAsync(Time.GetTimeInSecondsSinceStart()));
        Assert.Null(session.Pending<OtpAction>("mfa-renewal"));
    }

    [Fact]
    public async Task PasswordRemedyTakesTheSessionsPasswordAgain()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        // A step-up request answered with the session's password earns the claim "step-up".
        await session.Gateway.PasswordAuthenticationAsync(PromptSession.Remedy("password-1", "step-up"));
        var prompt = Assert.IsType<EnterPasswordCredentialsAction>(session.Pending<IUserAction>("password-1"));

        // A wrong password keeps the prompt up with the InvalidPassword message.
        await session.AnswerAsync<EnterPasswordCredentialsAction>("password-1", action => action.Password = "wrong");
        Assert.Equal(I18NHelper.Localize("DisplayMessages.InvalidPassword"), prompt.ErrorMessage?.Message);

        await session.AnswerAsync<EnterPasswordCredentialsAction>("password-1", action => action.Password = "alice-password");
        Assert.True(prompt.ShowSuccessfulCheck);
        Assert.Null(prompt.ErrorMessage);
        Assert.Contains("step-up", session.Claims());
    }

    [Fact]
    public async Task ReasonRemedyWantsAReasonAndPutsItInTheDeviceClaims()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        await session.Gateway.ReasonAsync(PromptSession.Remedy("reason-1", "audit"));

        // An empty reason is not accepted, so the check mark stays off.
        var prompt = await session.AnswerAsync<ReasonAction>("reason-1", action => action.Reason = "");
        Assert.False(prompt.ShowSuccessfulCheck);
        await session.AnswerAsync<ReasonAction>("reason-1", action => action.Reason = "Quarterly close");
        Assert.True(prompt.ShowSuccessfulCheck);
        // The reason is stored in the device claims under "reason." plus the claim suffix, here
        // "reason.audit".
        Assert.Equal("Quarterly close", session.Client.DeviceClaims.DeviceClaimsToken!.Claims["reason.audit"]);
    }

    [Fact]
    public async Task DisplayMessageGoesOnceAnswered()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        await session.Gateway.DisplayMessageAsync(new JsonObject { ["message"] = "Read the policy.", ["actionIdentifier"] = "message-1" });
        Assert.Equal("Read the policy.", session.Pending<DisplayMessageAction>("message-1")?.Message);

        // A display message needs nothing filled in; submitting it is the answer.
        await session.AnswerAsync<DisplayMessageAction>("message-1", _ => { });
        Assert.Null(session.Pending<DisplayMessageAction>("message-1"));
    }

    /// <summary>
    /// alice's password was changed elsewhere when her sign-in expired: the renewal prompt asks
    /// for it, tells a wrong one, and the right one renews the sign-in.
    /// </summary>
    [Fact]
    public async Task ExpiredSignInIsRenewedWithTheNewPassword()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        var client = session.Client;
        var provider = (CredentialProvider)session.LoginData.IdentityProvider;
        // The session's stored credentials now hold a stale password, so the renewal cannot sign
        // in with them and asks through a RenewCredentialsAction.
        provider.Credentials = new Credentials("alice", new SecureBytes("old-password"u8.ToArray()));
        var controller = session.Factory.CreateControllerLogic(session.LoginData, session.Logic, session.Factory.CreateSiteStatusProvider(session.LoginData));
        var tokenId = client.Tokens.ClaimsToken.Info.TokenId;
        // The renewal runs in the controller pass, so every wait below runs that pass too.
        Func<Task> controllerPass = () => controller.ProcessAsync(Time.GetTimeInSecondsSinceStart());
        client.Tokens.UpdateTokenId(tokenId, 0);

        await session.RunUntilAsync(() => session.Actions.GetPendingConsumerActions().OfType<RenewCredentialsAction>().Any(), controllerPass);
        var prompt = session.Actions.GetPendingConsumerActions().OfType<RenewCredentialsAction>().Single();

        await session.AnswerAsync<RenewCredentialsAction>(prompt.Id, action => action.Password = new SecureBytes("wrong"u8.ToArray()), controllerPass);
        // A wrong password gives the generic authentication-failed message, unlike the
        // InvalidPassword message of the password remedy.
        Assert.Equal(I18NHelper.Localize("AuthenticationDisplayMessages.AuthenticationFailed"), prompt.ErrorMessage?.Message);

        await session.AnswerAsync<RenewCredentialsAction>(prompt.Id, action => action.Password = new SecureBytes("alice-password"u8.ToArray()), controllerPass);
        Assert.True(prompt.ShowSuccessfulCheck);
        Assert.NotEqual(tokenId, client.Tokens.ClaimsToken.Info.TokenId);
    }

    /// <summary>
    /// gina's message of the day shows at login; confirmed, it is kept in the settings and does
    /// not show in the next session, even after a restart.
    /// </summary>
    [Fact]
    public async Task ConfirmedMessageOfTheDayIsNotShownAgain()
    {
        var session = await PromptSession.LogInAsync(_standIn, "gina");
        var settings = session.Client.AppConfig.SettingsManager;
        // Confirming in Actions writes to the settings through this subscription.
        session.Actions.OnMessageOfTheDayConfirmed += settings.AddOrUpdateConfirmedMessageOfTheDay;
        // The login's consumables carry the fullscreen message of the day for gina.
        await session.Logic.ConsumeAsync(session.LoginData.Consumables);
        // The message of the day has the fixed id "message-of-the-day".
        var motd = session.Pending<MessageOfTheDayAction>("message-of-the-day");
        Assert.StartsWith("The Branch site is down", motd?.Message);
        Assert.True(motd!.ShowFullscreen);

        await session.Actions.ConfirmMessageOfTheDayAsync(motd.Id, true);
        Assert.Null(session.Pending<MessageOfTheDayAction>(motd.Id));
        Assert.False(session.Logic.IsShown(motd));

        // A new SettingsManager over the same folder, the parent of the scripts path, stands for a
        // restart and must read the confirmation back for this host and message.
        var restarted = new SettingsManager(Path.GetDirectoryName(settings.ScriptsPath)!, false, false);
        Assert.True(restarted.IsConfirmedMessageOfTheDay(session.Client.Url.Url.Host, motd.Message));
        var nextSession = session.Factory.CreateUserActionLifeCycleLogic(session.LoginData);
        // The same message for the same host, given to a new life-cycle logic, puts up no prompt.
        await nextSession.ConsumeAsync(MotdConsumable.GetFullScreen(session.Client.Url.Url.Host, motd.Message));
        Assert.Null(session.Pending<MessageOfTheDayAction>(motd.Id));
    }

    /// <summary>
    /// The password warning names its expiry and may be dismissed; a renewal without a warning
    /// takes it down.
    /// </summary>
    [Fact]
    public async Task PasswordWarningIsShownUntilDismissedOrNoLongerWarned()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        // The warning's Expires comes from the date given here, and the warning can be dismissed.
        await session.Logic.ConsumeAsync(new PasswordWarningConsumable("Your password expires soon.", "2030-01-01"));
        var warning = session.Pending<PasswordExpirationAction>("password-expiration");
        Assert.Equal(("2030-01-01", true), (warning?.Expires, warning?.Dismissable));

        // Cancelling from the UI dismisses the warning.
        await session.Actions.AppCancelledAsync(warning!.Id);
        Assert.Null(session.Pending<PasswordExpirationAction>(warning.Id));

        await session.Logic.ConsumeAsync(new PasswordWarningConsumable("Your password expires soon.", "2030-01-01"));
        // Raised again, the warning is taken down by removing every request of its type.
        await session.Logic.RemoveRequestsAsync(typeof(PasswordExpirationAction));
        Assert.Null(session.Pending<PasswordExpirationAction>(warning.Id));
    }

    /// <summary>
    /// The entitlements' shortcuts are actions: activating one launches its URL (here handed to the
    /// UI), it shows as processing until the UI deactivates it. A shortcut nothing can open gets
    /// the unsupported-shortcut notice, which deactivating takes down.
    /// </summary>
    [Fact]
    public async Task ShortcutsLaunchWhenActivated()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        // There are no app sources, so the shortcuts come only from the entitlements in the
        // authorization data parsed below.
        var apps = session.Factory.CreateClientAppLogic(session.Client.Tokens, new NoAppSources(), session.Logic);
        apps.ParseEntitlementToken(session.Client.Tokens.AuthorizationData.SiteEntitlements);
        await apps.ProcessAsync();
        var shortcut = session.Actions.GetPendingConsumerActions().OfType<AppShortcut>().First(action => action.Message == "Headquarters intranet");
        var opened = new List<string>();
        session.Actions.OnSendWeblink += opened.Add;

        // Activation hands the URL to the UI and marks the shortcut as processing until it is
        // deactivated; AppTriggered marks it as processing again.
        await session.Actions.ActivateActionAsync(shortcut.Id);
        Assert.Equal([shortcut.Url], opened);
        Assert.True(shortcut.Processing);
        await session.Actions.DeactivateActionAsync(shortcut.Id);
        Assert.False(shortcut.Processing);
        session.Actions.AppTriggered(shortcut.Id);
        Assert.True(shortcut.Processing);

        // A shortcut of a kind nothing here can open raises the notice with the fixed id
        // "unsupported-shortcut".
        await session.Logic.ConsumeAsync(new UnsupportedShortcutConsumable("RPC"));
        await session.Actions.DeactivateActionAsync("unsupported-shortcut");
        Assert.Null(session.Pending<UnsupportedShortcutAction>("unsupported-shortcut"));
    }

    /// <summary>
    /// Reports no sources and no change, so the app logic has only the entitlements' shortcuts.
    /// </summary>
    private sealed class NoAppSources : Shared.Client.Logic.Components.ClientApps.Interfaces.IClientAppSourcesProvider
    {
        public bool AppSourceProvidersChanged(out IEnumerable<Shared.Client.Logic.Components.ClientApps.Interfaces.IClientAppSourceProvider> sources)
        {
            sources = [];
            return false;
        }
    }

    /// <summary>
    /// The choices of a one-of remedy share its group: answering one takes them all down, and the
    /// others' answers are no longer taken.
    /// </summary>
    [Fact]
    public async Task AnsweringOneChoiceOfAOneOfRemedyEndsTheOthers()
    {
        var session = await PromptSession.LogInBobAsync(_standIn);
        // Two choices share one group: an OTP with its provider, and a reason without one, both
        // with the claim suffix "step".
        var choices = new JsonArray(
            new JsonObject { ["type"] = "otp-authentication", ["message"] = "Code", ["actionIdentifier"] = "choice-otp", ["claimSuffix"] = "step", ["providerId"] = UserDirectory.ProviderId("local").ToString() },
            new JsonObject { ["type"] = "reason", ["message"] = "Why?", ["actionIdentifier"] = "choice-reason", ["claimSuffix"] = "step" });
        await session.Gateway.RemedyActionsOneOfAsync(new JsonObject { ["groupId"] = "group-1", ["displayName"] = "Finance", ["actions"] = choices });
        var otp = session.Pending<OtpAction>("choice-otp")!;
        Assert.Equal(["group-1"], otp.GroupIds);
        Assert.Equal(["group-1"], session.Pending<ReasonAction>("choice-reason")!.GroupIds);

        // Answering the reason choice ends the group, so the OTP prompt goes too and is no longer
        // shown.
        await session.AnswerAsync<ReasonAction>("choice-reason", action => action.Reason = "Month end");
        await session.RunUntilAsync(() => session.Pending<ReasonAction>("choice-reason") == null);
        Assert.Null(session.Pending<OtpAction>("choice-otp"));
        Assert.False(session.Logic.IsShown(otp));

        // A correct code submitted afterwards to the ended OTP choice earns no claim and brings no
        // OTP prompt back.
        otp.Otp = PromptSession.BobCode();
        await otp.SubmitAsync();
        await session.Logic.ProcessAsync();
        await otp.StopTaskAsync();
        Assert.DoesNotContain("step", session.Claims());
        Assert.Empty(session.Actions.GetPendingConsumerActions().OfType<OtpAction>());
    }

    /// <summary>
    /// A claims token that expires takes the gateways' remedies with it; other prompts stay.
    /// </summary>
    [Fact]
    public async Task RemediesExpireWithTheClaimsToken()
    {
        var session = await PromptSession.LogInAsync(_standIn, "alice");
        await session.Gateway.ReasonAsync(PromptSession.Remedy("reason-2", "audit"));
        await session.Logic.ConsumeAsync(new PasswordWarningConsumable("Your password expires soon.", "2030-01-01"));

        // Expiring the claims token removes the gateway's reason remedy, while the password
        // warning, which came from a consumable, stays.
        session.Client.Tokens.UpdateTokenId(session.Client.Tokens.ClaimsToken.Info.TokenId, 0);
        await session.RunUntilAsync(() => session.Pending<ReasonAction>("reason-2") == null);
        Assert.NotNull(session.Pending<PasswordExpirationAction>("password-expiration"));
    }

    /// <summary>
    /// Logging out takes every prompt down, and what arrives later puts nothing up.
    /// </summary>
    [Fact]
    public async Task LogoutAbortsThePrompts()
    {
        var session = await PromptSession.LogInBobAsync(_standIn);
        await session.Gateway.OtpAuthenticationAsync(PromptSession.Remedy("otp-2", "late"));
        await session.Gateway.ReasonAsync(PromptSession.Remedy("reason-3", "audit"));
        var otp = session.Pending<OtpAction>("otp-2")!;
        // An OTP answer has been submitted and one pass run before the logic is disposed.
        otp.Otp = PromptSession.BobCode();
        await otp.SubmitAsync();
        await session.Logic.ProcessAsync();

        // Disposing the logic stands for the logout here: every pending action goes.
        await session.Logic.DisposeAsync();
        Assert.Empty(session.Actions.GetPendingConsumerActions());

        // After disposal, a new gateway message and a request for new input on the old OTP both
        // leave the list empty.
        await session.Gateway.DisplayMessageAsync(new JsonObject { ["message"] = "Too late.", ["actionIdentifier"] = "message-2" });
        await session.Logic.RequestNewInputAsync(otp);
        Assert.Empty(session.Actions.GetPendingConsumerActions());
    }
}
