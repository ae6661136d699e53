using Client.Platform;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Ui;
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
