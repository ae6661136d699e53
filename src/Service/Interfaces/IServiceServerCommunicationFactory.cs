using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces;

public interface IServiceServerCommunicationFactory
{
    /// <summary>
    /// A started server in the working directory (the current one when null). With
    /// replaceExisting, a socket file left by an earlier run is removed first.
    /// </summary>
    ICommunicationServer Create(string? workingDirectory, bool replaceExisting);
}
