using System.Buffers;
using System.Collections.Concurrent;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Extensions;
using Shared.Utility.Json;
using StreamJsonRpc;
using StreamJsonRpc.Protocol;

namespace Shared.Communication.Rpc.Factory;

public static class JsonRpcFactory
{
    /// <summary>
    /// JSON-RPC over a text message channel, one JSON-RPC message per text message, written with
    /// System.Text.Json and the project's serializer options. Non-public target methods are
    /// callable too, since some services declare their JSON-RPC methods protected. The caller starts
    /// listening; disposing the JsonRpc disposes the channel when it is disposable. With
    /// answerBeforeClosing the end of the input is taken only once every request read is answered.
    /// </summary>
    public static JsonRpc CreateJsonRpc(ITextMessageCommunication communication, string name, object target,
        bool answerBeforeClosing = false)
    {
        var formatter = new SystemTextJsonFormatter { JsonSerializerOptions = Serializer.DefaultJson };
        var rpc = new JsonRpc(new TextMessageHandler(communication, formatter, answerBeforeClosing));
        rpc.AddLocalRpcTarget(target, new JsonRpcTargetOptions { AllowNonPublicInvocation = true });
        rpc.Disconnected += (_, e) => Log.Debug(name.CreateCallerLog($"Disconnected: {e.Reason} '{e.Description}'."));
        return rpc;
    }

    private class TextMessageHandler(ITextMessageCommunication communication, SystemTextJsonFormatter formatter,
        bool answerBeforeClosing) : MessageHandlerBase(formatter)
    {
        private readonly ConcurrentDictionary<RequestId, TaskCompletionSource> _unanswered = new();

        public override bool CanRead => true;
        public override bool CanWrite => true;

        protected override async ValueTask<JsonRpcMessage?> ReadCoreAsync(CancellationToken cancellationToken)
        {
            string? message;
            do
            {
                message = await communication.ReadMessageAsync().WaitAsync(cancellationToken).ConfigureAwait(false);
            } while (message != null && string.IsNullOrWhiteSpace(message));

            // A null message means the other side closed the channel.
            if (message == null)
            {
                await Task.WhenAll(_unanswered.Values.Select(answer => answer.Task))
                    .WaitAsync(cancellationToken).ConfigureAwait(false);
                return null;
            }
            var rpcMessage = formatter.Deserialize(new ReadOnlySequence<byte>(Encoding.UTF8.GetBytes(message)));
            if (answerBeforeClosing && rpcMessage is JsonRpcRequest { IsResponseExpected: true } request)
            {
                _unanswered[request.RequestId] = new TaskCompletionSource();
            }
            return rpcMessage;
        }

        protected override async ValueTask WriteCoreAsync(JsonRpcMessage content, CancellationToken cancellationToken)
        {
            try
            {
                var buffer = new ArrayBufferWriter<byte>();
                formatter.Serialize(buffer, content);
                await communication.SendMessageAsync(Encoding.UTF8.GetString(buffer.WrittenSpan) + "\n").ConfigureAwait(false);
            }
            finally
            {
                if (content is IJsonRpcMessageWithId answer and not JsonRpcRequest
                    && _unanswered.TryRemove(answer.RequestId, out var answered))
                {
                    answered.SetResult();
                }
            }
        }

        protected override ValueTask FlushAsync(CancellationToken cancellationToken)
        {
            // Every message is handed over whole in WriteCoreAsync, so nothing is buffered here.
            return default;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (communication as IDisposable)?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
