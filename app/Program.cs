/*
 * Parses the command line, builds the app configuration and logic factory, then runs either the
 * headless service or the UI-facing client until SIGINT or SIGTERM cancels the shared token; bad
 * arguments print the usage and exit with 2, and a finished run exits with 0.
 */
using System.Runtime.InteropServices;
using Client;
using Shared.Client.App;

App.RegisterAppExceptionHandler();

ClientOptions options;
try
{
    options = ClientOptions.Parse(args);
}
catch (ArgumentException e)
{
    Console.Error.WriteLine($"{e.Message}\nUsage: {ClientOptions.Usage}");
    return 2;
}

var appConfig = ClientStart.CreateAppConfiguration(options);
var logicFactory = ClientStart.CreateLogicFactory(options, appConfig);

// Ctrl-C and SIGTERM end the business logic, so the client stops the way a UI's quit stops it.
using var stop = new CancellationTokenSource();
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
if (options.Headless)
{
    await ClientStart.RunHeadlessAsync(ClientStart.CreateHeadlessApp(options, appConfig, logicFactory), logicFactory, stop.Token);
    return 0;
}
await ClientStart.RunAsync(ClientStart.CreateApp(options, logicFactory), logicFactory, stop.Token);
return 0;

void Stop(PosixSignalContext context)
{
    // Setting Cancel keeps the runtime from ending the process at once, so the run winds down
    // through the token instead.
    context.Cancel = true;
    stop.Cancel();
}
