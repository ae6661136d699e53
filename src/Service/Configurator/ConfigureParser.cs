using Shared.Service.Configurator.Contracts;

namespace Shared.Service.Configurator;

public class ConfigureParser
{
	public StoredConfigurationContract GetConfig(bool ignoreAuthenticationParameters)
	{
		throw new NotImplementedException();
	}

	public GenericContract RemoveConfig()
	{
		throw new NotImplementedException();
	}

	public List<ParseResultContract> ParseConfigureParams(ConfigurationContract config)
	{
		throw new NotImplementedException();
	}
}
