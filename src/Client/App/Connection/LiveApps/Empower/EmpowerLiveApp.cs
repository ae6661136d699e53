using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Communication.Rpc.Factory;
using Shared.Debug;
using StreamJsonRpc;

namespace Shared.Client.App.Connection.LiveApps.Empower
{
    /// <summary>
    /// One connected UI. Its calls reach EmpowerRpcService over JSON-RPC, and the status provider's
    /// events go back to it as JSON-RPC notifications whose parameters are one object:
    /// sendCurrentState (StateContract), pendingConsumerActionsUpdated {actions}, sendSamlLink
    /// {url}, sendWeblink {url}, sendStoredSettings {secureStorageBlob}, webStatusUpdated
    /// (WebStatusContract), logout {removeCredentials, errorMessage} and suspendOrResume
    /// {suspended}. The app closes when the UI closes its connection.
    /// </summary>
    public class EmpowerLiveApp : IDisposable
    {
        private readonly StatusProvider _statusProvider;
        private readonly Guid _liveAppInstance = Guid.NewGuid();
        private readonly JsonRpc _rpc;
        private int _closed;

        public EmpowerLiveApp(ITextMessageCommunication communication, StatusProvider statusProvider, bool isWeb)
        {
            _statusProvider = statusProvider;
            var service = new EmpowerRpcService(statusProvider, new EmpowerIncomingContractLogic(statusProvider),
                isWeb, _liveAppInstance);
            _rpc = JsonRpcFactory.CreateJsonRpc(communication, "EmpowerLiveApp", service);
            _statusProvider.OnSendCurrentState += SendCurrentState;
            _statusProvider.OnPendingConsumerActionsUpdatedAsync += SendPendingConsumerActionsAsync;
            _statusProvider.OnSendSamlLink += SendSamlLink;
            _statusProvider.OnSendWeblink += SendWeblink;
            _statusProvider.OnSendStoredSettings += SendStoredSettings;
            _statusProvider.OnWebStatusUpdated += SendWebStatus;
            _statusProvider.OnLogout += SendLogout;
            _statusProvider.OnSuspendOrResume += SendSuspendOrResume;
            _rpc.Disconnected += (_, _) => Dispose();
            _rpc.StartListening();
        }

        /// <summary>
        /// Raised once, when the UI's connection has closed or the app was disposed.
        /// </summary>
        public event Action<EmpowerLiveApp>? OnClosed;

        public bool Closed => _closed == 1;

        /// <summary>
        /// Sends the UI a "ping" request. Any answer within the timeout counts, an error too (a UI
        /// need not know the method); no answer, or a closed connection, does not.
        /// </summary>
        public async Task<bool> PingAsync(int timeoutMilliseconds)
        {
            using var timeout = new CancellationTokenSource(timeoutMilliseconds);
            try
            {
                await _rpc.InvokeWithCancellationAsync("ping", null, timeout.Token).ConfigureAwait(false);
                return true;
            }
            catch (ConnectionLostException)
            {
                return false;
            }
            catch (RemoteRpcException)
            {
                return true;
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the notifications and closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1)
            {
                return;
            }
            _statusProvider.OnSendCurrentState -= SendCurrentState;
            _statusProvider.OnPendingConsumerActionsUpdatedAsync -= SendPendingConsumerActionsAsync;
            _statusProvider.OnSendSamlLink -= SendSamlLink;
            _statusProvider.OnSendWeblink -= SendWeblink;
            _statusProvider.OnSendStoredSettings -= SendStoredSettings;
            _statusProvider.OnWebStatusUpdated -= SendWebStatus;
            _statusProvider.OnLogout -= SendLogout;
            _statusProvider.OnSuspendOrResume -= SendSuspendOrResume;
            _rpc.Dispose();
            OnClosed?.Invoke(this);
        }

        private void SendCurrentState()
        {
            _ = NotifyAsync("sendCurrentState", StateContract.FromStatusProvider(_statusProvider));
        }

        private Task SendPendingConsumerActionsAsync()
        {
            return NotifyAsync("pendingConsumerActionsUpdated", new
            {
                actions = _statusProvider.GetPendingConsumerActions().Select(PendingActionContract.FromAction).ToList()
            });
        }

        /// <summary>
        /// A link tied to another live app's sign-in is not this UI's.
        /// </summary>
        private void SendSamlLink(string url, Guid? liveAppInstance)
        {
            if (liveAppInstance == null || liveAppInstance == _liveAppInstance)
            {
                _ = NotifyAsync("sendSamlLink", new { url });
            }
        }

        private void SendWeblink(string url)
        {
            _ = NotifyAsync("sendWeblink", new { url });
        }

        private void SendStoredSettings(string secureStorageBlob)
        {
            _ = NotifyAsync("sendStoredSettings", new { secureStorageBlob });
        }

        private void SendWebStatus()
        {
            _ = NotifyAsync("webStatusUpdated", _statusProvider.SessionDetailsHandler.WebStatus);
        }

        private void SendLogout(bool removeCredentials, ErrorMessage? errorMessage)
        {
            _ = NotifyAsync("logout", new { removeCredentials, errorMessage = errorMessage?.Message });
        }

        private void SendSuspendOrResume()
        {
            _ = NotifyAsync("suspendOrResume", new { suspended = _statusProvider.Suspended });
        }

        /// <summary>
        /// A notification that cannot be sent is dropped: the UI has gone, and the app closes with
        /// its connection.
        /// </summary>
        private async Task NotifyAsync(string name, object argument)
        {
            try
            {
                await _rpc.NotifyWithParameterObjectAsync(name, argument).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Debug($"EmpowerLiveApp: '{name}' not sent: {e.Message}");
            }
        }
    }
}
