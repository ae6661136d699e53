/*
 * Hosts the business logic created by the factory and drives its lifecycle for subclasses such as
 * App. StartBusinessLogic waits until the logic is ready, logs process, OS and runtime details,
 * and installs native log callbacks. It then runs StartAsync on the thread pool and keeps that
 * task. WaitForBusinessLogicThreadAsync awaits the kept task, so it returns at once if called
 * before StartBusinessLogic. ShutdownBusinessLogic only signals a stop, while DisposeAsync signals
 * and then disposes.
 */
using Shared.Client.DeviceClaims;
using Shared.Client.Logic;
using Shared.Client.Logic.Factory;
using Shared.Debug;
using Shared.Extensions;
using Shared.FIDO2;
using Shared.Ssl;
using Shared.Utility.Version;

namespace Shared.Client.App;

public class ApplicationContext : IAsyncDisposable
{
    private readonly BusinessLogic? _businessLogic;
    private readonly Os? _osInformation;

    /// <summary>
    /// Kept in static fields so the delegates handed to the native libraries stay referenced and
    /// are not garbage collected while native code can still call them.
    /// </summary>
    private static readonly SslWrapper.LogCallback ShimLogCallback = LogFunction;
    private static readonly Fido2Wrapper.LogCallback ShimFido2LogCallback = LogFunction;

    private Task? _businessLogicTask;

    protected ApplicationContext(LogicFactory logicFactory, bool waitForReady = true)
    {
        _businessLogic = logicFactory.CreateBusinessLogic(waitForReady);
        _osInformation = logicFactory.OsInformation;
    }

    public virtual async ValueTask DisposeAsync()
    {
        if (_businessLogic == null)
        {
            return;
        }
        _businessLogic.Shutdown();
        await _businessLogic.DisposeAsync().ConfigureAwait(false);
    }

    protected void ShutdownBusinessLogic()
    {
        Log.Debug("Shutdown business logic");
        _businessLogic?.Shutdown();
    }

    protected async Task StartBusinessLogic()
    {
        // Throws NullReferenceException if the factory returned no business logic.
        await _businessLogic!.WaitForReady();

        // Start sequence
        Log.Info("Process starting.");
        Log.Info($"Running as user '{Environment.UserName}'.");
        Log.Info($"Client Version: {ApplicationVersion.Current()?.Version}");
        Log.Info($"OS Information: {_osInformation!.Name} {_osInformation.Version}");
        Log.Info($"Runtime Version: {Environment.Version}");
        Log.Info($"Hostname: {Environment.MachineName}");
        Log.Info($"DNS Hostname: {System.Net.Dns.GetHostName()}");

        SetShimLogging();

        Log.Info($"Using: {SslWrapper.shim_get_ssl_version()}");

        // Task.Run returns as soon as StartAsync is scheduled, and the stored task is what
        // WaitForBusinessLogicThreadAsync later awaits.
        _businessLogicTask = Task.Run(() => _businessLogic.StartAsync());
        Log.Debug("BusinessLogic Thread ended");
    }

    // This sets the Logging for the Native/C code
    private static void SetShimLogging()
    {
        // Callbacks are installed only when Log.Level is Debug or lower, since LogFunction writes
        // at Debug and its output would be dropped otherwise.
        if (Log.Level > Debug.LogLevel.Debug)
        {
            return;
        }
        SslWrapper.shim_set_log_callback(ShimLogCallback, SslWrapper.ShimLogLevel.Level2);
        Fido2Wrapper.shim_fido2_set_log_callback(ShimFido2LogCallback, Fido2Wrapper.Fido2ShimLogLevel.Level2);
    }

    private static void LogFunction(string text)
    {
        Log.Debug($"SHIM: '{text}'");
    }

    protected async Task WaitForBusinessLogicThreadAsync()
    {
        Log.Debug("Waiting for logic thread to end");
        if (_businessLogicTask == null)
        {
            return;
        }
        await _businessLogicTask.ConfigureAwait(false);
        Log.Debug("Logic thread ended");
    }
}
