using Shared.Client.Logic.Factory;
using Shared.Client.Service;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.App;

public class App : ApplicationContext
{
    // This is only useful when debugging on a usermode service without the UI
    private const bool _isDebug = false;

    public const bool DefaultQuitOnConnectionLost = true;
    /// <summary>
    /// Rebuilt by RestartServiceListener, so the current instance can change over the App's
    /// lifetime.
    /// </summary>
    private IServiceListenerFactory _serviceListenerFactory;
    private IServiceListener? _serviceListener;

    public App(LogicFactory logicFactory, IServiceListenerFactory serviceListenerFactory)
        : base(logicFactory)
    {
        _serviceListenerFactory = serviceListenerFactory;
    }

    public event Action? OnServiceListenerReady;

    /// <summary>
    /// Only logs the exception. UnhandledException cannot stop the process from terminating.
    /// </summary>
    public static void RegisterAppExceptionHandler()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            Exception e = (Exception)args.ExceptionObject;
            Log.Fatal(LogExtensions.CreateCallerLog(nameof(App), $"Unhandled exception '{e}"));
        };
    }

    /// <summary>
    /// Always invokes the function.
    /// </summary>
    public static TReturnType EvaluateIfRelease<TReturnType>(Func<TReturnType> func)
    {
        return func.Invoke();
    }

    /// <summary>
    /// The listener is torn down first, then the base class shuts down the business logic.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        if (_serviceListener != null)
        {
            _serviceListener.OnShutdown -= ShutdownBusinessLogic;
            _serviceListener.Dispose();
            _serviceListener = null;
        }

        await base.DisposeAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The first call only creates the listener, with no ping and no ready event. Later calls raise
    /// OnServiceListenerReady only after a successful ping. A failed check restarts the listener
    /// and raises nothing.
    /// </summary>
    public async Task RestartServiceListenerIfNeededAsync()
    {
        // if service listener is not created let's create it once
        if (_serviceListener == null)
        {
            RestartServiceListener();
            return;
        }

        if (await CheckServiceListenerAsync().ConfigureAwait(false))
        {
            OnServiceListenerReady?.Invoke();
        }
    }

    // check if the service is reachable
    private async Task<bool> CheckServiceListenerAsync()
    {
        // this loop is to make sure we can get an healthy ping from UI/Lib.
        for (int i = 0; i < 3; i++)
        {
            // Three attempts, each with a 1000 ms ping timeout and 1000 ms pauses between them. A
            // dead listener costs about 3×1000 + 2×1000 = 5000 ms before the restart.
            if (await _serviceListener!.PingAsync(1000))
            {
                return true;
            }

            if (i < 2)
            {
                await Task.Delay(1000);
            }
        }

        // The service is not able to ping the UI/Lib
        Log.Warn("Failed to ping UI - restarting service listener");
        RestartServiceListener();
        return false;
    }

    public void RestartServiceListener()
    {
        if (_serviceListener != null)
        {
            // Unsubscribing first means the old listener no longer triggers ShutdownBusinessLogic.
            _serviceListener.OnShutdown -= ShutdownBusinessLogic;
            _serviceListener.Dispose();
        }

        _serviceListener = _serviceListenerFactory.CreateServiceListener();
        // The handler is subscribed before Start, so a shutdown raised while starting is not
        // missed.
        _serviceListener.OnShutdown += ShutdownBusinessLogic;
        _serviceListener.Start();
    }

    // Should wait for the shutdown to happen
    public async Task RunUntilExit()
    {
        // StartBusinessLogic runs a Task in the background
        await StartBusinessLogic().ConfigureAwait(false);
        // The listener starts only after the business logic is ready and running.
        RestartServiceListener();

        await WaitForBusinessLogicThreadAsync().ConfigureAwait(false);
    }
}
