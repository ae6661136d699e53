/*
 * A disposable server that reports opened connections through OnConnectionOpen.
 */
namespace Shared.Base.Stream.Interfaces;

public interface ICommunicationServer : IDisposable
{
    event ConnectionOpenDelegate OnConnectionOpen;
}
