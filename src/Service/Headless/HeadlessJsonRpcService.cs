/*
 * Binds the configurator RPC service to the headless UI handler, which acts both as the config
 * handler for status and reload and as the target of logout requests.
 */
using Shared.Service.Configurator;

namespace Shared.Service.Headless;

internal class HeadlessJsonRpcService : ConfiguratorJsonRpcService
{
	private readonly ServiceUiHandler _serviceUiHandler;

	public HeadlessJsonRpcService(ConfigureParser configureParser, ServiceUiHandler serviceUiHandler)
		:base(configureParser, serviceUiHandler)
	{
		_serviceUiHandler = serviceUiHandler;
	}

	protected override void Logout()
	{
		_serviceUiHandler.RequestLogout();
	}
}
