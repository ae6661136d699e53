using Client.Platform;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.AutoUpdate;
using Shared.Client.Logic.Components.ClientIdle;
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
    private readonly StatusProvider _statusProvider;
    private readonly SetupLogic _setupLogic;
    private readonly SessionCollectionLogic _sessionCollectionLogic;
    private int _pushes;

    public BusinessLogicTests()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        var settingsManager = new SettingsManager(data, isService: false, isWeb: false);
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
        _statusProvider.OnSendCurrentState += () => _pushes++;
    }

    private BusinessLogic Create(bool waitForReady) =>
        BusinessLogic.CreateAsync(_setupLogic, _statusProvider, _sessionCollectionLogic, 1, waitForReady);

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
}
