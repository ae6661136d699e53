using Client.Platform;
using Shared.Client.App;
using Shared.Client.App.Configuration;
using Shared.Client.DeviceClaims.Implementations;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Factory;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Debug;
using Shared.FIDO2;
using Shared.Proxy;
using Shared.Service;
using Shared.Service.Configurator;
using Shared.Service.Headless;

namespace Client;

/// <summary>
/// Builds the client from its options and runs it: the platform implementations, the logic
/// factory of the variant, and the App with its UI listener.
/// </summary>
public static class ClientStart
{
    /// <summary>
    /// How often the UI listener is checked, so that a UI can connect again after it was lost.
    /// </summary>
    public static TimeSpan ListenerCheckInterval { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Also creates the data folder and points Log at its logs folder.
    /// </summary>
    public static AppConfiguration CreateAppConfiguration(ClientOptions options)
    {
        JsonFile.CreateOwnerOnlyDirectory(options.DataDirectory);
        Log.Directory = Path.Combine(options.DataDirectory, "logs");
        JsonFile.CreateOwnerOnlyDirectory(Log.Directory);

        var isWeb = options.Variant == "web";
        ISystemInformationProvider systemInformationProvider = isWeb
            ? new WebSystemInformationProvider(Log.Directory)
            : new SystemInformationProvider(options.DataDirectory);
        var shortcutHandler = new ShortcutHandler(openLinksInUi: isWeb);
        var settingsManager = new SettingsManager(options.DataDirectory, isService: options.Headless, isWeb);
        return new AppConfiguration(
            settingsManager,
            new SecureStorage(options.DataDirectory, isWeb ? settingsManager : null),
            new PlatformTools(),
            systemInformationProvider,
            shortcutHandler,
            new Fido2Handler(),
            new ExternalAuthenticationHandler(shortcutHandler))
        {
            ScriptExtensionHandlers = [new ShellScriptExtensionHandler()]
        };
    }

    public static LogicFactory CreateLogicFactory(ClientOptions options, AppConfiguration appConfig)
    {
        var driver = new DriverCommunicationFactory(options.DriverSocket);
        var updateLogic = new InstallerUpdateLogic(appConfig.SettingsManager, Path.Combine(options.DataDirectory, "update"));
        return options.Variant switch
        {
            "lite" => LogicFactory.Proxy(appConfig, () => new ProxyVpnDriver(new NullProxyAutoConfig()), updateLogic),
            "web" => LogicFactory.Web(appConfig, driver),
            "mobile" => LogicFactory.Mobile(appConfig, () => new VpnDriver(driver, appConfig.PlatformTools)),
            _ => new LogicFactory(appConfig, driver, updateLogic,
                options.Headless ? ClientType.Headless : ClientType.Full)
        };
    }

    public static App CreateApp(ClientOptions options, LogicFactory logicFactory)
    {
        return new App(logicFactory,
            new TcpServiceListenerFactory(logicFactory.EmpowerLiveAppFactory, options.Port, options.Token));
    }

    /// <summary>
    /// The headless service: the configurator's socket, served by the ConfigureParser and the
    /// service UI handler on the stored configuration.
    /// </summary>
    public static HeadlessApp CreateHeadlessApp(ClientOptions options, AppConfiguration appConfig, LogicFactory logicFactory)
    {
        var configuratorManager = new ConfiguratorManager(options.DataDirectory,
            (SettingsManager)appConfig.SettingsManager, appConfig.SecureStorage);
        var serviceUiHandler = new ServiceUiHandler(logicFactory.StatusProvider, configuratorManager, appConfig.PlatformTools);
        var serviceListener = new ServiceListener(new UnixSocketServerFactory(Path.GetFileName(options.Socket!)),
            new HeadlessConnectionFactory(new ConfigureParser(configuratorManager), serviceUiHandler),
            Path.GetDirectoryName(options.Socket));
        return new HeadlessApp(logicFactory, serviceListener, serviceUiHandler);
    }

    /// <summary>
    /// Runs until the business logic ends or <paramref name="stop"/> ends it, and disposes the app.
    /// </summary>
    public static async Task RunHeadlessAsync(HeadlessApp app, LogicFactory logicFactory, CancellationToken stop)
    {
        await using var registration = stop.Register(logicFactory.StatusProvider.Shutdown);
        try
        {
            await app.RunUntilExit();
        }
        finally
        {
            await app.DisposeAsync();
        }
    }

    /// <summary>
    /// Runs until the business logic ends, by the UI's quit or by <paramref name="stop"/>, and
    /// disposes the App in the end.
    /// </summary>
    public static async Task RunAsync(App app, LogicFactory logicFactory, CancellationToken stop)
    {
        await using var registration = stop.Register(logicFactory.StatusProvider.Shutdown);
        try
        {
            var run = app.RunUntilExit();
            while (await Task.WhenAny(run, Task.Delay(ListenerCheckInterval, stop)) != run)
            {
                if (!stop.IsCancellationRequested)
                {
                    await app.RestartServiceListenerIfNeededAsync();
                }
            }
            await run;
        }
        finally
        {
            await app.DisposeAsync();
        }
    }
}
