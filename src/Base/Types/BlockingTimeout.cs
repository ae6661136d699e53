namespace Shared.Base.Types;

/// <summary>
/// A wait that blocks the calling thread. Cancel ends the wait in progress, and every later one,
/// with OperationCanceledException until Reset arms the timeout again.
/// </summary>
public class BlockingTimeout : IDisposable
{
    private readonly int _timeoutMilliseconds;
    private readonly object _lock = new();
    private CancellationTokenSource _cancellation = new();

    public BlockingTimeout(int timeoutMilliseconds)
    {
        _timeoutMilliseconds = timeoutMilliseconds;
    }

    public void Timeout()
    {
        CancellationToken token;
        lock (_lock)
            token = _cancellation.Token;

        token.WaitHandle.WaitOne(_timeoutMilliseconds);
        token.ThrowIfCancellationRequested();
    }

    public void Cancel()
    {
        lock (_lock)
            _cancellation.Cancel();
    }

    public void Reset()
    {
        lock (_lock)
        {
            if (!_cancellation.IsCancellationRequested)
                return;

            _cancellation.Dispose();
            _cancellation = new CancellationTokenSource();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
