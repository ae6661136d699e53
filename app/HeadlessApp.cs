using Shared.Client.App;
using Shared.Client.Logic.Factory;
using Shared.Service;

namespace Client;

/// <summary>
/// The headless service: no UI attaches, a configurator talks to the ServiceListener instead, so
/// the app signals ready itself and the service UI handler answers the login actions.
/// </summary>
public class HeadlessApp(LogicFactory logicFactory, ServiceListener serviceListener, ServiceUiHandler serviceUiHandler)
    : ApplicationContext(logicFactory)
{
    public async Task RunUntilExit()
    {
        serviceListener.Start();
        // The service UI handler waits on the logic loop before answering a failed sign-in again;
        // a stop disposes it, which ends that wait, so that the loop can end.
        logicFactory.StatusProvider.OnShutdown += serviceUiHandler.Dispose;
        logicFactory.StatusProvider.Ready(new ReadyParams { AutoLogin = true });
        await StartBusinessLogic().ConfigureAwait(false);
        await WaitForBusinessLogicThreadAsync().ConfigureAwait(false);
    }

    public override async ValueTask DisposeAsync()
    {
        logicFactory.StatusProvider.OnShutdown -= serviceUiHandler.Dispose;
        serviceListener.Dispose();
        await base.DisposeAsync().ConfigureAwait(false);
    }
}
