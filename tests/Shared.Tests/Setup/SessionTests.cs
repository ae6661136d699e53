using Client.Platform;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Factory;
using Shared.Debug;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.ProfileSetup;

/// <summary>
/// Sessions made by SessionLogicFactory for the stored profiles of a client built as the start
/// builds it, with the stand-in as their controller.
/// </summary>
public class SessionTests(StandInFixture fixture) : IClassFixture<StandInFixture>
{
    [Fact]
    public async Task GroupSelectionGoesByWeightAndPassesOverTheUnavailable()
    {
        var sessions = await CreateSessionsAsync(("p1", 3), ("p2", 1), ("p3", 0));

        var random = new Random(7);
        var picks = Enumerable.Range(0, 4000).Select(_ => sessions.SelectSessionLogicOnWeight(random).Profile.ExtractedId).ToList();
        Assert.DoesNotContain("p3", picks);
        Assert.InRange(picks.Count(p => p == "p1"), 2800, 3200);

        var now = DateTimeOffset.Now;
        sessions[0].UnavailableAt = now;
        Assert.Equal("p2", (await sessions.SelectSessionLogicAsync(now, CancellationToken.None)).Profile.ExtractedId);
        sessions[1].UnavailableAt = now;
        Assert.Equal("p3", (await sessions.SelectSessionLogicAsync(now, CancellationToken.None)).Profile.ExtractedId);
        await Assert.ThrowsAsync<OperationCanceledException>(() => sessions.SelectSessionLogicAsync(now, new CancellationToken(true)));
    }

    /// <summary>
    /// Signed in to the fallback while the preferred profile's controller does not answer, the UI
    /// has one reconnect prompt. The two answers take no other prompt; reconnect tries the group
    /// again and, with the preferred profile still unreachable, stays on the fallback with its
    /// prompt; cancel takes the prompt down.
    /// </summary>
    [Fact]
    public async Task AFallbackSessionOffersToReconnectToItsGroup()
    {
        var data = CreateData(fixture.StandIn, "g", ("p1", 1), ("p2", 0));
        var settings = new SettingsManager(data, isService: false, isWeb: false);
        settings.Profiles = settings.Profiles.Select(p => { p.ControllerUrl = p.Id == "p1" ? "https://localhost:1/" : p.ControllerUrl; return p; }).ToList();
        var client = new SetupTests.TestClient(data);
        var status = client.StatusProvider;
        var businessLogic = client.Factory.CreateBusinessLogic(waitForReady: false);
        Task RunUntilAsync(Func<bool> condition) => RunBusinessLogicUntilAsync(businessLogic, condition);
        await RunUntilAsync(() => status.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any());
        await client.CallAsync(new LoginCredentialsContractLogic(new LoginCredentialsContract { Username = "gina", Password = "gina-password" },
            status.AppSettings.CryptoKey));
        await RunUntilAsync(() => status.GetPendingConsumerActions().OfType<MessageOfTheDayAction>().Any());

        Assert.Equal("p2", status.SelectedProfile?.ExtractedId);
        var prompt = Assert.Single(status.GetPendingConsumerActions().OfType<ReconnectFallbackProfileAction>());
        var motd = status.GetPendingConsumerActions().OfType<MessageOfTheDayAction>().Single();
        Assert.False((await client.CallAsync(new RespondReconnectFallbackProfile(new RespondGenericContract { Id = motd.Id }))).Success);
        Assert.False((await client.CallAsync(new RespondCancelReconnectFallbackProfile(new RespondGenericContract { Id = motd.Id }))).Success);
        Assert.Contains(motd, status.GetPendingConsumerActions());

        Assert.True((await client.CallAsync(new RespondReconnectFallbackProfile(new RespondGenericContract { Id = prompt.Id }))).Success);
        await RunUntilAsync(() => !status.ProfileSelectionOngoing);
        Assert.Equal("p2", status.SelectedProfile?.ExtractedId);
        Assert.Single(status.GetPendingConsumerActions().OfType<ReconnectFallbackProfileAction>());

        Assert.True((await client.CallAsync(new RespondCancelReconnectFallbackProfile(new RespondGenericContract { Id = prompt.Id }))).Success);
        Assert.Empty(status.GetPendingConsumerActions().OfType<ReconnectFallbackProfileAction>());
        Assert.Contains(motd, status.GetPendingConsumerActions());
    }

    /// <summary>
    /// Profiles an administrator writes into the settings after the start come in with the web
    /// reload, also while the session waits for its sign-in. Signed in, the reload waits for the
    /// logout, and what the client writes meanwhile keeps the written profiles. A listener that
    /// comes while the session waits hears of the sign-in's web status.
    /// </summary>
    [Fact]
    public async Task ReloadingWebProfilesTakesTheProfilesStoredNow()
    {
        var data = CreateData(fixture.StandIn, null, ("p1", 0));
        var client = new SetupTests.TestClient(data, "web");
        var status = client.StatusProvider;
        var businessLogic = client.Factory.CreateBusinessLogic(waitForReady: false);
        await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());
        Assert.Equal(ConnectionStatus.Disconnected, status.ConnectionStatus);

        void WriteProfiles(params (string Id, int Weight)[] profiles) => _ = new SettingsManager(data, isService: false, isWeb: true)
            { Profiles = new SettingsManager(CreateData(fixture.StandIn, null, profiles), isService: false, isWeb: true).Profiles };
        WriteProfiles(("p1", 0), ("p2", 0));
        status.ReloadWebProfiles();

        Assert.Equal(["p1", "p2"], status.Profiles.Select(p => p.ExtractedId));

        await RunBusinessLogicUntilAsync(businessLogic, () => status.GetPendingConsumerActions().OfType<CredentialsLoginAction>().Any());
        var loggedIn = false;
        status.OnWebStatusUpdated += () => loggedIn = status.SessionDetailsHandler.WebStatus.LoggedIn;
        await client.CallAsync(new LoginCredentialsContractLogic(new LoginCredentialsContract { Username = "alice", Password = "alice-password" },
            status.AppSettings.CryptoKey));
        await RunBusinessLogicUntilAsync(businessLogic, () => loggedIn && status.ConnectionStatus is not (ConnectionStatus.Disconnected or ConnectionStatus.Idle));
        WriteProfiles(("p1", 0), ("p2", 0), ("p3", 0));
        status.ReloadWebProfiles();
        status.SetAutoSaml(true);
        Assert.Equal(["p1", "p2"], status.Profiles.Select(p => p.ExtractedId));
        status.Logout(false);
        Assert.Equal(["p1", "p2", "p3"], status.Profiles.Select(p => p.ExtractedId));
    }

    /// <summary>
    /// A made session is logging in, which counts as disconnected, so a suspend leaves it alone.
    /// Each state leads only to the one after it: idle, logging in, logged in, disconnecting,
    /// logging in again.
    /// </summary>
    [Fact]
    public async Task EachSessionStateLeadsOnlyToTheStateAfterIt()
    {
        var session = (SessionLogic)(await CreateSessionsAsync(("p1", 1)))[0];
        Assert.Equal(ConnectionStatus.Disconnected, session.ConnectionStatus);
        await session.SuspendAsync();

        SessionLogicState[] states =
            [new IdleState(session), new LoggingInState(session), new LoggedInState(session, 60), new DisconnectingState(session)];
        int[] next = [1, 2, 3, 1];
        for (var from = 0; from < states.Length; from++)
        {
            foreach (var to in Enumerable.Range(0, states.Length).Where(to => to != next[from]))
            {
                Assert.False(await states[from].DoTransitionAsync(states[to]), $"{states[from]} -> {states[to]}");
            }
        }
        Assert.True(await states[0].DoTransitionAsync(states[1]));
    }

    /// <summary>
    /// Removing the current profile queues the next one, and the same pass selects it: removals
    /// come before selections, so nothing stays queued.
    /// </summary>
    [Fact]
    public async Task RemovingTheCurrentProfileSelectsTheNextInTheSamePass()
    {
        var client = CreateClient(null, ("p1", 0), ("p2", 0));
        var businessLogic = client.Factory.CreateBusinessLogic(waitForReady: false);
        await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());
        var first = client.StatusProvider.SelectedProfile!;
        Assert.Equal("p1", first.ExtractedId);

        await client.StatusProvider.SetupLogic.RemoveProfileAsync(first);
        await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());

        Assert.Equal("p2", client.StatusProvider.SelectedProfile?.ExtractedId);
        Assert.False(client.StatusProvider.ProfileSelectionOngoing);
        Assert.Single(client.StatusProvider.GetPendingConsumerActions());
    }

    /// <summary>
    /// Stored profiles at the stand-in, in one group unless it is null, whose CA is stored as
    /// adding a profile stores it.
    /// </summary>
    private SetupTests.TestClient CreateClient(string? group, params (string Id, int Weight)[] profiles)
    {
        return new SetupTests.TestClient(CreateData(fixture.StandIn, group, profiles));
    }

    internal static string CreateData(ControllerStandIn.StandIn standIn, string? group, params (string Id, int Weight)[] profiles)
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        new SecureStorage(data).StoreCaCertificate("localhost", standIn.Pki.Ca.ExportCertificatePem());
        _ = new SettingsManager(data, isService: false, isWeb: false)
        {
            Profiles = profiles.Select(p => new StoredProfile
            {
                Id = p.Id, Name = p.Id, ControllerUrl = $"https://localhost:{standIn.Port}/",
                CaFingerprint = standIn.Pki.CaFingerprint, Group = group, Weight = p.Weight,
                IdentityProvider = new ProviderNameObject { Name = "local", Type = "Credentials" }
            }).ToList()
        };
        return data;
    }

    private static async Task RunBusinessLogicUntilAsync(BusinessLogic businessLogic, Func<bool> condition)
    {
        for (var pass = 0; !condition(); pass++)
        {
            Assert.True(pass < 200, "The client did not get there in time.");
            await businessLogic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());
            await Task.Delay(50);
        }
    }

    private async Task<List<ISessionLogic>> CreateSessionsAsync(params (string Id, int Weight)[] profiles)
    {
        var client = CreateClient("g", profiles);
        var appConfig = client.AppConfig;
        var setup = client.StatusProvider.AppSettings.Setup;
        var factory = new SessionLogicFactory(appConfig, client.StatusProvider, setup,
            () => new VpnDriver(new DriverCommunicationFactory(Path.Combine(Log.Directory!, "driver.sock")), appConfig.PlatformTools),
            appConfig.ExternalAuthenticationHandler, new NullVersionUpdateLogic(),
            () => appConfig.CreateDeviceClaimsHandler(setup, appConfig, ClientType.Full), ClientType.Full,
            new LogPackageHandler(appConfig.SettingsManager, appConfig.SystemInformationProvider),
            client.Factory.OverrideSrcIpProvider);
        var sessions = new List<ISessionLogic>();
        foreach (var profile in setup.Profiles)
        {
            sessions.Add(await factory.CreateAsync(profile));
        }
        return sessions;
    }
}
