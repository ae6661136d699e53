namespace Shared.Base.Stream.Interfaces;

/// <summary>
/// A channel of whole text messages. ReadMessageAsync returns null once the other side has closed
/// the channel. The JSON-RPC link ends every message it sends with a newline.
/// </summary>
public interface ITextMessageCommunication
{
    Task<string?> ReadMessageAsync();
    Task SendMessageAsync(string message);
}
