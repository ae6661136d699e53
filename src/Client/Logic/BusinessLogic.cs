/*
 * Drives the client through idle, setup and profile states on a polling loop. StartAsync calls
 * ProcessAsync on each pass, which first applies any queued state and then lets the current state
 * do its work; that work calls back into ProcessSetupAsync or ProcessProfileAsync. The status
 * provider and setup logic event handlers never switch state themselves: they only queue or clear
 * a pending state, and the next pass applies it. Every switch goes through the current state's
 * DoTransitionAsync, which may refuse it.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Setup;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic;

public class BusinessLogic : IStateLogic, IAsyncDisposable {
    private readonly SetupLogic _setupLogic;
    private readonly StatusProvider _statusProvider;
    private readonly SessionCollectionLogic _sessionCollectionLogic;
    /// <summary>
    /// Milliseconds passed to Thread.Sleep between two loop passes.
    /// </summary>
    private readonly int _processLoopWait;
    private readonly bool _waitForReady;
    /// <summary>
    /// Starts as IdleState and is replaced only after the current state has accepted the new one.
    /// </summary>
    private BusinessLogicState _internalState;
    /// <summary>
    /// Holds at most one pending state, so a second QueueState before the next pass overwrites the
    /// first.
    /// </summary>
    private BusinessLogicState? _queuedState;

    public static BusinessLogic Create(SetupLogic setupLogic, StatusProvider statusProvider, SessionCollectionLogic sessionCollectionLogic, int processLoopWait, bool waitForReady = true) {
        return new BusinessLogic(setupLogic, statusProvider, sessionCollectionLogic, processLoopWait, waitForReady);
    }

    /// <summary>
    /// When waitForReady is false, setup starts at once: IdleState accepts any transition, so the
    /// state becomes SetupState without waiting for OnReady.
    /// </summary>
    public async Task WaitForReady() {
        if (_waitForReady) {
            // setup starts once the status provider signals ready
            return;
            
        }

        await UpdateInternalStateAsync(new SetupState(this));
    }
    
    /// <summary>
    /// Cleared by Shutdown, the OnShutdown event and DisposeAsync. The loop checks it only at the
    /// top of each pass, so a running pass and its sleep still finish.
    /// </summary>
    private bool _keepRunning = true;

    private BusinessLogic(SetupLogic setupLogic, StatusProvider statusProvider, SessionCollectionLogic sessionCollectionLogic, int processLoopWait, bool waitForReady = true) {
        _internalState = new IdleState(this);
        _processLoopWait = processLoopWait;
        _waitForReady = waitForReady;

        _setupLogic = setupLogic;
        // Every handler subscribed here is unsubscribed again in DisposeAsync.
        _setupLogic.OnSetupWillBeUpdated += HandleOnSetupWillBeUpdated;
        
        _sessionCollectionLogic = sessionCollectionLogic;

        _statusProvider = statusProvider;
        _statusProvider.OnReady += HandleOnReady;
        _statusProvider.OnCleanUpState += HandleOnCleanUpState;
        _statusProvider.OnShutdown += HandleOnShutdown;
    }

    public async ValueTask DisposeAsync() {
        Log.Debug("Begin dispose");
        // The session collection is disposed before the loop flag is cleared and the handlers are
        // removed.
        await _sessionCollectionLogic.DisposeAsync().ConfigureAwait(false);
        
        Shutdown();
        _statusProvider.OnReady         -=  HandleOnReady;
        _statusProvider.OnCleanUpState  -=  HandleOnCleanUpState;
        _statusProvider.OnShutdown      -=  HandleOnShutdown;
        _setupLogic.OnSetupWillBeUpdated -= HandleOnSetupWillBeUpdated;
        
        Log.Debug("Dispose completed");
        
        GC.SuppressFinalize(this);
    }

    public void Shutdown() {
        _keepRunning = false;
    }
    
    /// <summary>
    /// Thread.Sleep blocks the calling thread, not just this task, for _processLoopWait
    /// milliseconds after each pass.
    /// </summary>
    public async Task StartAsync() {
        while (_keepRunning) {
            var currentTime = Time.GetTimeInSecondsSinceStart();
            await ProcessAsync(currentTime);
            
            Thread.Sleep(_processLoopWait);
        }
    }

    private async Task ProcessAsync(Time currentTime) {
        // Applying the queue first means a SetupState queued by ProcessProfileAsync on one pass
        // takes effect before the next profile pass runs.
        await UpdateToQueuedStateAsync();
        await _internalState.ProcessAsync(currentTime);
    }

    /// <summary>
    /// SetupState calls this on every pass and stays in setup until the setup logic reports
    /// completion.
    /// </summary>
    public async Task ProcessSetupAsync(Time currentTime) {
        var isComplete = _setupLogic.Process(currentTime);
        // The state stays unchanged while shutting down, even if setup has just completed.
        if (isComplete == false || _keepRunning == false) {
            return;
        }
        
        // Switches directly, without the queue, because this runs on the loop itself.
        await UpdateInternalStateAsync(new ProfileState(this));
    }

    public async Task ProcessProfileAsync(Time currentTime) {
        var processIsActive = await _sessionCollectionLogic.ProcessAsync(currentTime);
        // An inactive session collection sends the client back to setup on the next pass.
        if (processIsActive == false) {
            QueueState(new SetupState(this));
        }
    }

    public Task PrepareStateAsync(IInternalState internalState) {
        Log.Debug("Prepare state '" + internalState.PrintClassName() + "'");
        // && binds tighter than ||, so the current state is sent on entering profile, or on
        // entering setup when no setup exists yet and no migration is pending. DoTransitionAsync
        // calls this before _internalState is replaced.
        if (internalState is SetupState && _statusProvider.AppSettings.Setup.Created == false && _setupLogic.WillMigrate == false ||
            internalState is ProfileState) {
            _statusProvider.SendCurrentState();
        }
        
        return Task.CompletedTask;
    }

    public Task DiscardStateAsync(IInternalState internalState) {
        Log.Debug("Discard state '" + internalState.PrintClassName() + "'");
        return Task.CompletedTask;
    }
    
    private void QueueState(BusinessLogicState queuedState) {
        Log.Debug("Queuing state '" + queuedState.PrintClassName() + "'");
        // Overwrites any earlier pending state.
        _queuedState = queuedState;
    }

    private async Task UpdateToQueuedStateAsync() {
        // Taken off the queue before the transition, so a refused state is not retried and a
        // state queued meanwhile waits for the next pass.
        var queuedState = Interlocked.Exchange(ref _queuedState, null);
        if (queuedState is null) {
            return;
        }
        
        Log.Debug($"Queued state ['{queuedState}']");
        await UpdateInternalStateAsync(queuedState);
    }
    
    private async Task UpdateInternalStateAsync(BusinessLogicState newState) {
        
        // Only the outgoing state decides. For example, SetupState rejects a second SetupState and
        // accepts only ProfileState.
        if (await _internalState.DoTransitionAsync(newState) == false) {
            // transition rejected by current state
            return;
        }
        Log.Debug($"NewLogicState ['{newState}', prev '{_internalState}']");
        _internalState = newState;
    }

    private void HandleOnReady() {
        // A repeated OnReady while in setup or profile is ignored.
        if (_internalState is IdleState) {
            QueueState(new SetupState(this));
        }
    }

    private void HandleOnCleanUpState() {
        // Drops the pending state without any transition or discard calls.
        _queuedState = null;
    }

    private void HandleOnShutdown() {
        Log.Debug("Shutdown requested");
        _keepRunning = false;
    }

    private void HandleOnSetupWillBeUpdated() {
        if (_internalState is IdleState) {
            // we don't have a running session or request a queued state while we are idle
            return;
        }
        
        // Given the idle check above, only ProfileState reaches this point, so a setup update
        // during a session queues a return to setup.
        if (_internalState is not SetupState) {
            QueueState(new SetupState(this));
        }
    }
}
