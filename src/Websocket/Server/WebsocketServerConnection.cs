using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Websocket.Server;

/// <summary>
/// The server side of a websocket on a raw connection. Start answers the HTTP upgrade request;
/// after that each text message travels as one websocket message, and System.Net.WebSockets does
/// the framing, the unmasking of client frames, pings and the close handshake.
/// The UI sends its auth token as the query parameter "token" of the upgrade URL, for example
/// new WebSocket("ws://127.0.0.1:PORT/?token=TOKEN"), because a browser websocket client cannot
/// set request headers.
/// </summary>
public class WebsocketServerConnection : ITextMessageCommunication, IDisposable
{
    private const string AcceptKeyGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    private readonly ICommunication _communication;
    private readonly string _name;
    private WebSocket? _webSocket;

    public WebsocketServerConnection(ICommunication communication, string name)
    {
        _communication = communication;
        _name = name;
    }

    /// <summary>
    /// Returns false, after answering with an HTTP error, when the request is no websocket upgrade
    /// or when a token is set and the request does not carry it. The caller then closes the
    /// connection.
    /// </summary>
    public bool Start(string? authToken)
    {
        try
        {
            var lines = ReadRequestHead().Split("\r\n");
            var target = lines[0].Split(' ').ElementAtOrDefault(1) ?? "";
            var headers = lines.Skip(1).Where(line => line.Contains(':'))
                .ToDictionary(line => line[..line.IndexOf(':')].Trim(), line => line[(line.IndexOf(':') + 1)..].Trim(),
                    StringComparer.OrdinalIgnoreCase);
            if (!headers.TryGetValue("Sec-WebSocket-Key", out var key) ||
                !"websocket".Equals(headers.GetValueOrDefault("Upgrade"), StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn(_name.CreateCallerLog("Refused a request that is no websocket upgrade."));
                Respond("400 Bad Request\r\nConnection: close\r\nContent-Length: 0");
                return false;
            }

            var query = target.Contains('?') ? target[(target.IndexOf('?') + 1)..] : "";
            if (!string.IsNullOrEmpty(authToken) && HttpUtility.ParseQueryString(query)["token"] != authToken)
            {
                Log.Warn(_name.CreateCallerLog("Refused a websocket upgrade without the right token."));
                Respond("403 Forbidden\r\nConnection: close\r\nContent-Length: 0");
                return false;
            }

            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptKeyGuid)));
            Respond($"101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}");
            _webSocket = WebSocket.CreateFromStream(_communication.Stream, new WebSocketCreationOptions { IsServer = true });
            return true;
        }
        catch (IOException e)
        {
            Log.Warn(_name.CreateCallerLog($"Websocket handshake failed: '{e.Message}'."));
            return false;
        }
    }

    public async Task<string?> ReadMessageAsync()
    {
        var buffer = new byte[4096];
        using var message = new MemoryStream();
        while (true)
        {
            var result = await _webSocket!.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
            }
        }
    }

    public Task SendMessageAsync(string message)
    {
        // The newline that ends a JSON-RPC message is not needed inside a websocket message.
        return _webSocket!.SendAsync(Encoding.UTF8.GetBytes(message.TrimEnd('\n')), WebSocketMessageType.Text, true,
            CancellationToken.None);
    }

    public void Dispose()
    {
        _webSocket?.Dispose();
        _communication.Dispose();
    }

    /// <summary>
    /// Reads the request line and headers, up to the empty line that ends them.
    /// </summary>
    private string ReadRequestHead()
    {
        var head = new StringBuilder();
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            var next = _communication.Stream.ReadByte();
            if (next < 0)
            {
                throw new IOException("Connection closed during the websocket handshake.");
            }
            head.Append((char)next);
        }
        return head.ToString();
    }

    private void Respond(string statusAndHeaders)
    {
        _communication.Stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {statusAndHeaders}\r\n\r\n"));
    }
}
