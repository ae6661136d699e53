namespace Shared.Communication.Rpc;

public class AsyncRequestResult<T>
{
    public AsyncRequestResult(T result, Exception? exception)
    {
    }
}
