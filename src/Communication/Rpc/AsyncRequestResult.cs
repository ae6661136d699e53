namespace Shared.Communication.Rpc;

/// <summary>
/// The outcome of a request that was not awaited: its result, or the exception that ended it.
/// </summary>
public class AsyncRequestResult<T>
{
    public AsyncRequestResult(T result, Exception? exception)
    {
        Result = result;
        Exception = exception;
    }

    public T Result { get; }
    public Exception? Exception { get; }
}
