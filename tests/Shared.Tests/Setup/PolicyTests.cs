using System.Net.Http.Json;
using Client;
using Client.Platform;
using Shared.Base.Types;
using Shared.Client.App.Configuration;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Factory;
using Shared.Client.Resources;
using Shared.Tests.Controller;
using Shared.Tests.Sites;
using Xunit;

namespace Shared.Tests.ProfileSetup;

/// <summary>
/// The administrator's policy (POST /admin/policy on the stand-in) working on a signed-in client
/// built as the start builds it, whose network and idle time the test sets.
/// </summary>
public class PolicyTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    private sealed class TestSystem(string data) : SystemInformationProvider(data), ISystemInformationProvider
    {
        public string[] DnsSuffixes { get; set; } = [];
        public int SecondsIdle { get; set; }
        IEnumerable<string> ISystemInformationProvider.GetFilteredDnsSuffixes() => DnsSuffixes;
        int ISystemInformationProvider.GetUserSecondsIdle() => SecondsIdle;
    }

    private sealed class SignedInClient(LogicFactory factory, TestSystem system, ISettingsManager settingsManager)
    {
        private readonly BusinessLogic _logic = factory.CreateBusinessLogic(waitForReady: false);
        private double _clock;
        public LogicFactory Factory { get; } = factory;
        public TestSystem System { get; } = system;
        public ISettingsManager SettingsManager { get; } = settingsManager;

        /// <summary>
        /// Profile passes of the loop, each a second later on the logic's clock.
        /// </summary>
        public async Task RunUntilAsync(Func<bool> condition, int passes = 200)
        {
            for (var pass = 0; !condition(); pass++)
            {
                Assert.True(pass < passes, "The client did not get there in time.");
                await _logic.ProcessProfileAsync(new Time(_clock++));
                await Task.Delay(50);
            }
        }
    }

    private async Task<SignedInClient> SignInAsync(object policy, string? driverSocket = null)
    {
        using (var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }))
        {
            (await http.PostAsJsonAsync($"https://localhost:{fixture.StandIn.Port}/admin/policy", policy)).EnsureSuccessStatusCode();
        }
        var data = SessionTests.CreateData(fixture.StandIn, null, ("p1", 0));
        var options = ClientOptions.Parse(["--port", "0", "--data", data, "--driver", driverSocket ?? Path.Combine(data, "driver.sock")]);
        var start = ClientStart.CreateAppConfiguration(options);
        var system = new TestSystem(data);
        var appConfig = new AppConfiguration(start.SettingsManager, start.SecureStorage, start.PlatformTools, system,
            start.ShortcutHandler, start.Fido2Handler, start.ExternalAuthenticationHandler);
        var client = new SignedInClient(ClientStart.CreateLogicFactory(options, appConfig), system, start.SettingsManager);
        var status = client.Factory.StatusProvider;
        await client.RunUntilAsync(() => status.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any());
        await new LoginCredentialsContractLogic(new LoginCredentialsContract { Username = "alice", Password = "alice-password" },
            status.AppSettings.CryptoKey).ResponseAsync(status);
        await client.RunUntilAsync(() => status.SessionDetailsHandler.SessionDetails.Username == "alice");
        return client;
    }

    /// <summary>
    /// The policy's suffix matches an adapter's whatever its case and trailing dot; the session
    /// suspends by policy and resumes when the network is no longer the trusted one.
    /// </summary>
    [Fact]
    public async Task ATrustedNetworkSuspendsTheSessionByPolicyUntilTheNetworkChanges()
    {
        var client = await SignInAsync(new { trustedNetworkCheck = new { dnsSuffix = "Corp.Example" } });
        var status = client.Factory.StatusProvider;
        client.System.DnsSuffixes = ["lab.example", "corp.example."];
        await client.RunUntilAsync(() => status.SessionDetailsHandler.SessionDetails.SuspendedByPolicy, passes: 40);
        Assert.True(client.Factory.StatusProvider.Suspended);

        client.System.DnsSuffixes = ["lab.example"];
        await client.RunUntilAsync(() => !status.SessionDetailsHandler.SessionDetails.Suspended, passes: 40);
        Assert.Equal(ConnectionStatus.Connecting, client.Factory.StatusProvider.ConnectionStatus);
    }

    /// <summary>
    /// A timeout of 15 minutes keeps a user idle for 900 s and signs out one idle for 901 s.
    /// </summary>
    [Fact]
    public async Task AUserIdleLongerThanTheInactivityTimeoutIsSignedOut()
    {
        var client = await SignInAsync(new { inactivityTimeoutMinutes = 15 });
        var status = client.Factory.StatusProvider;
        client.System.SecondsIdle = 900;
        var passes = 0;
        await client.RunUntilAsync(() => ++passes > 3);
        Assert.NotEqual(ConnectionStatus.Disconnected, status.ConnectionStatus);

        // The login prompt carries the reason in the push that brings it back to the UI.
        var reasons = new List<string?>();
        status.OnPendingConsumerActionsUpdatedAsync += () =>
        {
            reasons.AddRange(status.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Select(a => a.LogoutErrorMessage?.Message));
            return Task.CompletedTask;
        };
        client.System.SecondsIdle = 901;
        await client.RunUntilAsync(() => reasons.Contains(I18NHelper.Localize("Warning.SignOutAfterIdle")), passes: 20);
        Assert.Equal(ConnectionStatus.Disconnected, status.ConnectionStatus);
    }

    /// <summary>
    /// The user's suspend (as the UI's suspend and resume reach it) is not one by policy. The
    /// connected sites leave the state while suspended and come back after the resume.
    /// </summary>
    [Fact]
    public async Task TheUsersSuspendDropsTheConnectionUntilResumed()
    {
        var driverSocket = Path.Combine(Directory.CreateTempSubdirectory().FullName, "driver.sock");
        await using var driver = new ConnectSitesTests.DriverStandInRun(driverSocket);
        var client = await SignInAsync(new { }, driverSocket);
        var status = client.Factory.StatusProvider;
        var ui = new EmpowerIncomingContractLogic(status);
        await client.RunUntilAsync(() => status.SessionDetailsHandler.Sites.Count(site => site.Connected) == 2);

        await ui.SuspendAsync();
        Assert.Equal((true, false), (status.Suspended, status.SessionDetailsHandler.SessionDetails.SuspendedByPolicy));
        Assert.Empty(status.SessionDetailsHandler.Sites);
        ui.Resume();
        Assert.False(status.Suspended);
        Assert.Equal(ConnectionStatus.Connecting, status.ConnectionStatus);
        await client.RunUntilAsync(() => status.ConnectionStatus == ConnectionStatus.Connected);
        Assert.Equal(2, status.SessionDetailsHandler.Sites.Count(site => site.Connected));

        // A resume of a session that is not suspended changes nothing.
        ui.Resume();
        Assert.Equal(ConnectionStatus.Connected, status.ConnectionStatus);
        Assert.Equal(2, status.SessionDetailsHandler.Sites.Count(site => site.Connected));
    }

    /// <summary>
    /// The desktop client reports a shortcut this machine cannot open (it has no URL handler) as
    /// not handled, instead of handing it to the UI; the user is told, and answers the notice.
    /// </summary>
    [Fact]
    public async Task AShortcutThisMachineCannotOpenRaisesTheUnsupportedShortcutNotice()
    {
        var client = await SignInAsync(new { });
        var status = client.Factory.StatusProvider;
        var weblinks = new List<string>();
        status.OnSendWeblink += weblinks.Add;
        await client.RunUntilAsync(() => status.GetPendingConsumerActions().OfType<AppShortcut>().Any());
        var shortcut = status.GetPendingConsumerActions().OfType<AppShortcut>().First();

        await new ActivateActionContractLogic(new UserActionContract { Id = shortcut.Id }).ResponseAsync(status);
        Assert.IsType<UnsupportedShortcutAction>(status.GetUserActionFromId("unsupported-shortcut"));
        Assert.Empty(weblinks);
        var answer = await new RespondUnsupportedShortcutContractLogic(new RespondGenericContract { Id = "unsupported-shortcut" })
            .ResponseAsync(status);
        Assert.True(answer.Success);
        await client.RunUntilAsync(() => status.GetUserActionFromId("unsupported-shortcut") == null, passes: 20);

        // A launch that reaches the client after the sign-out is told at the next sign-in.
        status.Logout(false);
        await client.RunUntilAsync(() => status.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any());
        await shortcut.ActivateAsync();
        await new LoginCredentialsContractLogic(new LoginCredentialsContract { Username = "alice", Password = "alice-password" },
            status.AppSettings.CryptoKey).ResponseAsync(status);
        await client.RunUntilAsync(() => status.GetUserActionFromId("unsupported-shortcut") != null);
    }

    /// <summary>
    /// Profiles the administrator controls once the user agrees can no longer be removed.
    /// </summary>
    [Fact]
    public async Task AnAgreedProfileConfigurationMakesTheProfilesTheAdministrators()
    {
        var client = await SignInAsync(new { profileSettings = new { controlledByAdmin = true, force = false } });
        var status = client.Factory.StatusProvider;
        var profile = status.SelectedProfile!;
        await client.RunUntilAsync(() => status.GetPendingConsumerActions().OfType<ProfileConfigurationUpdateAction>().Any());
        Assert.Empty(client.SettingsManager.ProfilesControlledByAdminCollectives);

        var answer = await new RespondProfileConfigurationUpdateContractLogic(new RespondGenericContract { Id = "profile-configuration-update" })
            .ResponseAsync(status);
        Assert.True(answer.Success);
        await client.RunUntilAsync(() => !status.GetPendingConsumerActions().OfType<ProfileConfigurationUpdateAction>().Any());
        Assert.Equal([fixture.StandIn.Pki.CaFingerprint], client.SettingsManager.ProfilesControlledByAdminCollectives);
        var removal = await new RemoveProfileContractLogic(new SetProfileContract { Profile = profile.ExtractedId }).ResponseAsync(status);
        Assert.Equal((false, "Profiles are managed by your administrator."), (removal.Success, removal.Error));
    }
}
