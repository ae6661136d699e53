/*
 * Produces a fresh HeadlessJsonRpcService each time CreateService is called, every one sharing the
 * parser and UI handler given at construction; ServiceListener calls it once per opened
 * connection.
 */
using Shared.Service.Configurator;
using Shared.Service.Interfaces;

namespace Shared.Service.Headless;

public class HeadlessConnectionFactory : IJsonRpcServiceOnConnectionFactory
{
	private readonly ConfigureParser _configureParser;
	private readonly ServiceUiHandler _serviceUiHandler;

	public HeadlessConnectionFactory(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler)
	{
		_configureParser = configureParser;
		_serviceUiHandler = serviceUiHandler;
	}

	public object CreateService()
	{
		return new HeadlessJsonRpcService(_configureParser, _serviceUiHandler);
	}
}
