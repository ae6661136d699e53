namespace Shared.Communication;

public static class CommunicationHelper
{
    /// <summary>
    /// How long a JSON-RPC request to the driver or a gateway may take when the caller names no
    /// timeout.
    /// </summary>
    public const int DefaultTimeoutMilliseconds = 30000;

    public static CancellationTokenSource GetTimeoutTokenSource(int? timeoutMilliseconds = null)
    {
        return new CancellationTokenSource(timeoutMilliseconds ?? DefaultTimeoutMilliseconds);
    }
}
