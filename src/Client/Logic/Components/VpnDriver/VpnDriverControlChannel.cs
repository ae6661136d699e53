using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Utility;


namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// Per-site text stream carried over the shared driver control channel. Only messages for this
    /// site id are queued. Once the driver link is lost, this site reports an error, or the channel
    /// is disposed, reads fail with IOException.
    /// </summary>
    public class VpnDriverControlChannel : ITextMessageCommunication, IDisposable
    {
        private readonly IVpnDriverControlChannelCommunication _vpnDriverCommunication;
        private readonly string _siteId;
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        /// <summary>
        /// Unbounded, so TryWrite never fails for capacity; it only fails after Complete.
        /// </summary>
        private readonly Channel<string> _incomingMessages = Channel.CreateUnbounded<string>();
        private string _sendBuffer = "";
        private readonly object _writeLock = new();

        public VpnDriverControlChannel(IVpnDriverControlChannelCommunication vpnDriverCommunication, string siteId)
        {
            _siteId = siteId;
            _vpnDriverCommunication = vpnDriverCommunication;
            vpnDriverCommunication.OnControlChannelMessageReceived += FilterIncomingMessage;
            vpnDriverCommunication.OnControlChannelErrorReceived += Disconnect;
            vpnDriverCommunication.OnConnectionChanged += ConnectionChanged;
        }

        private void FilterIncomingMessage(string siteId, object message)
        {
            if (siteId != _siteId)
            {
                return;
            }

            var text = Utility.Json.Serializer.ToJson(message);
            try
            {
                _incomingMessages.Writer.TryWrite(text);
            }
            catch (InvalidOperationException)
            {
                // The exception is swallowed. The message will be lost, but retrying or
                // a proper time-out will save us.
            }
        }

        private void ConnectionChanged(bool connected)
        {
            if (!connected)
            {
                // Cancellation cannot be undone. After any disconnect every read throws, even if
                // the driver reconnects later, so a new channel is needed.
                _cancellationTokenSource.Cancel();
            }
        }

        private void Disconnect(string siteId)
        {
            if (siteId != _siteId)
            {
                return;
            }

            _cancellationTokenSource.Cancel();
        }

        public async Task<string> ReadMessageAsync()
        {
            try
            {
                return await _incomingMessages.Reader.ReadAsync(_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                throw new System.IO.IOException($"'{_siteId}': vpnd connection is lost.");
            }
            catch (ChannelClosedException)
            {
                throw new System.IO.IOException($"'{_siteId}': connection already closed.");
            }
        }

        public void SendMessage(string message)
        {
            // JSON serializer only receives full message objects, so we have to accumulate
            // message fragments.
            lock (_writeLock)
            {
                _sendBuffer += message;
                // Fragments accumulate until one contains a newline. For example, "{\"a\":"
                // followed by "1}\n" sends {"a":1}. Each line is then parsed as one JSON
                // document.
                if (_sendBuffer.IndexOf('\n') == -1)
                {
                    // Message is INCOMPLETE, no newline means at least one json message is incomplete, wait for another call.
                    return;
                }
                var fragments = _sendBuffer.Split('\n');
                // Only the text after the last newline stays, kept before parsing, so a parse
                // failure carries no complete line into the next call.
                _sendBuffer = fragments[^1];
                foreach (var fragment in fragments[..^1])
                {
                    var jsonDocument = JsonDocument.Parse(fragment);
                    var contract = new VpnDriverControlChannelMessageContract { SiteId = _siteId, Message = jsonDocument };
                    _vpnDriverCommunication.SendControlChannelMessage(contract);
                }
            }
        }

        public Task SendMessageAsync(string message)
        {
            return Task.Run(() => SendMessage(message));
        }

        public void Dispose()
        {
            // Inform subscribers of the error and cancel them
            try
            {
                _vpnDriverCommunication.OnControlChannelMessageReceived -= FilterIncomingMessage;
                _vpnDriverCommunication.OnControlChannelErrorReceived -= Disconnect;
                _vpnDriverCommunication.OnConnectionChanged -= ConnectionChanged;
                // Cancel comes before Complete, so pending readers get "connection is lost" rather
                // than "already closed".
                _cancellationTokenSource.Cancel();
                _incomingMessages.Writer.Complete();
            }
            catch (ThreadAbortException)
            {
                // ignore
            }
        }
    }
}
