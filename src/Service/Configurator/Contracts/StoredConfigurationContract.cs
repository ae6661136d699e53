namespace Shared.Service.Configurator.Contracts;

public class StoredConfigurationContract
{
}
