using System.Text;
using Shared.Base.Stream.Interfaces;

namespace Shared.Base.Stream;

/// <summary>
/// Newline-delimited text over a byte connection: each line is one message.
/// </summary>
public class TextLineStreamToMessageCommunication : ITextMessageCommunication, IDisposable
{
    private readonly ICommunication _communication;
    private readonly StreamReader _reader;

    public TextLineStreamToMessageCommunication(ICommunication communication)
    {
        _communication = communication;
        _reader = new StreamReader(communication.Stream, new UTF8Encoding(false));
    }

    public async Task<string?> ReadMessageAsync()
    {
        return await _reader.ReadLineAsync().ConfigureAwait(false);
    }

    public async Task SendMessageAsync(string message)
    {
        // A message that already ends with a newline is written as it is.
        var line = message.EndsWith('\n') ? message : message + "\n";
        await _communication.Stream.WriteAsync(Encoding.UTF8.GetBytes(line)).ConfigureAwait(false);
        await _communication.Stream.FlushAsync().ConfigureAwait(false);
    }

    public void Dispose()
    {
        _communication.Dispose();
    }
}
