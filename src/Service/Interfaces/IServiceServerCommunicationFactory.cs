using Shared.Base.Stream.Interfaces;

namespace Shared.Service.Interfaces;

public interface IServiceServerCommunicationFactory
{
	ICommunicationServer Create(string? workingDirectory, bool flag);
}
