namespace Shared.Service.Configurator.Contracts;

public class ConfigurationResponseContract
{
	public bool Success { get; set; }
	public List<ParseResultContract> Results { get; set; }
}
