using Client.Platform;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientIdle;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Profiles;
using Shared.Client.Logic.Components.Session;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui;
using Xunit;

namespace Shared.Tests.Logic;

/// <summary>
/// BusinessLogic joined as LogicFactory joins it. State pushes show the state entered: entering
/// setup without a stored setup pushes the state once.
/// </summary>
public class BusinessLogicTests
{
    private StatusProvider _statusProvider = null!;
    private SetupLogic _setupLogic = null!;
    private SessionCollectionLogic _sessionCollectionLogic = null!;
    private int _pushes;

    public BusinessLogicTests()
    {
        Build();
    }

    /// <summary>
    /// A new client on a fresh data folder that holds the given stored profiles.
    /// </summary>
    private void Build(params StoredProfile[] storedProfiles)
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        var settingsManager = new SettingsManager(data, isService: false, isWeb: false) { Profiles = storedProfiles };
        var secureStorage = new SecureStorage(data);
        var systemInformation = new NullSystemInformationProvider();
        var sessionCollection = new SessionCollection();
        var setup = new Setup(settingsManager, secureStorage, sessionCollection);
        _setupLogic = new SetupLogic(setup, settingsManager, () => throw new InvalidOperationException());
        _statusProvider = new StatusProvider(_setupLogic, new LogPackageHandler(settingsManager, systemInformation),
            settingsManager, secureStorage, systemInformation, new NullVersionUpdateLogic(), new AppSettings(setup),
            sessionCollection);
        _sessionCollectionLogic = new SessionCollectionLogic(null!, sessionCollection, new NullClientIdleLogic());
        _statusProvider.SessionCollectionLogic = _sessionCollectionLogic;
        _pushes = 0;
        _statusProvider.OnSendCurrentState += () => _pushes++;
    }

    private BusinessLogic Create(bool waitForReady) =>
        BusinessLogic.Create(_setupLogic, _statusProvider, _sessionCollectionLogic, 1, waitForReady);

    [Fact]
    public async Task IdleGoesToSetupAndSetupRefusesASecondSetup()
    {
        var logic = Create(waitForReady: false);

        await logic.WaitForReady();
        Assert.Equal(1, _pushes);

        await logic.WaitForReady();
        Assert.Equal(1, _pushes);
    }

    [Fact]
    public async Task AReadyQueuedWhileIdleIsDroppedByACleanUpBeforeTheLoopTakesIt()
    {
        var logic = Create(waitForReady: true);
        await logic.WaitForReady();
        Assert.Equal(0, _pushes);

        _statusProvider.Ready(new ReadyParams());
        _statusProvider.CleanState();
        var loop = Task.Run(logic.StartAsync);
        await Task.Delay(50);
        _statusProvider.Shutdown();
        await loop;

        // Only Ready's own push: setup was never entered.
        Assert.Equal(1, _pushes);
    }

    [Fact]
    public async Task AReadyWhileIdleTakesEffectInTheNextPass()
    {
        var logic = Create(waitForReady: true);
        await logic.WaitForReady();

        _statusProvider.Ready(new ReadyParams());
        await RunUntilPushesAsync(logic, 2);

        // Ready's own push, then entering setup without a setup.
        Assert.Equal(2, _pushes);
    }

    /// <summary>
    /// With a stored profile setup is complete, so setup leads to profile. Once the profile is
    /// gone the profile state finds no session and queues setup, which the loop then enters.
    /// </summary>
    [Fact]
    public async Task IdleGoesToSetupAndProfileAndBackToSetupWhenNoProfileIsLeft()
    {
        Build(new StoredProfile
        {
            Id = "p1", Name = "one", ControllerUrl = "https://localhost:1/", CaFingerprint = "00",
            IdentityProvider = new ProviderNameObject { Name = "local", Type = "Credentials" }
        });
        var logic = Create(waitForReady: false);

        await logic.WaitForReady();
        Assert.Equal(0, _pushes);

        await logic.ProcessSetupAsync(Time.GetTimeInSecondsSinceStart());
        Assert.Equal(1, _pushes);

        await _setupLogic.RemoveProfileAsync(_statusProvider.Profiles.Single());
        await logic.ProcessProfileAsync(Time.GetTimeInSecondsSinceStart());
        Assert.Equal(2, _pushes);

        await RunUntilPushesAsync(logic, 3);
        Assert.Equal(3, _pushes);
    }

    /// <summary>
    /// Runs the loop until the pushes reach the count (at most 5 s) and a few passes more.
    /// </summary>
    private async Task RunUntilPushesAsync(BusinessLogic logic, int pushes)
    {
        var loop = Task.Run(logic.StartAsync);
        for (var waited = 0; _pushes < pushes && waited < 5000; waited += 10)
        {
            await Task.Delay(10);
        }
        await Task.Delay(50);
        _statusProvider.Shutdown();
        await loop;
    }
}
