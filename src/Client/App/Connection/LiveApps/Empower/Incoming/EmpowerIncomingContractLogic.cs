using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    /// <summary>
    /// Runs each UI call's contract logic against the status provider of the live app, and does
    /// the calls that need no contract.
    /// </summary>
    public class EmpowerIncomingContractLogic(StatusProvider statusProvider)
    {
        public async Task<object> ContractResponseAsync<TContract>(IIncomingContractLogic<TContract> contractLogic)
        {
            return await contractLogic.ResponseAsync(statusProvider).ConfigureAwait(false);
        }

        /// <summary>
        /// A logout from the UI keeps remembered credentials, so a later start can sign in again.
        /// </summary>
        public void Logout()
        {
            statusProvider.Logout(false);
        }

        public Task SuspendAsync()
        {
            return statusProvider.SuspendAsync();
        }

        public void Resume()
        {
            statusProvider.Resume();
        }

        public void Shutdown()
        {
            statusProvider.Shutdown();
        }
    }
}
