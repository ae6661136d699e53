/*
 * A disposable listener that starts, answers pings within a timeout, and signals shutdown.
 */
namespace Shared.Client.Service;

public interface IServiceListener : IDisposable
{
    event Action? OnShutdown;
    void Start();
    Task<bool> PingAsync(int timeoutMilliseconds);
}
