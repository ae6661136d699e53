/*
 * Handler that reloads asynchronously, reports status and tells whether it is suspended.
 */
using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Interfaces;

public interface IServiceConfigHandler
{
	bool Suspended { get; }
	Task ReloadAsync();
	StatusResponseContract GetStatus(StatusContract? statusContract);
}
