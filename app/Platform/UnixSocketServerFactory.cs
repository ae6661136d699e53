using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;
using Shared.Ssl.Server;

namespace Client.Platform;

/// <summary>
/// The headless service's socket: a Unix socket of the given name in the working directory (an
/// absolute path stays as it is).
/// </summary>
public class UnixSocketServerFactory(string socketName) : IServiceServerCommunicationFactory
{
    public ICommunicationServer Create(string? workingDirectory, bool replaceExisting)
    {
        var listener = new UnixSocketListener(
            Path.Combine(workingDirectory ?? Directory.GetCurrentDirectory(), socketName), "HeadlessService", replaceExisting);
        listener.Start();
        return listener;
    }
}
