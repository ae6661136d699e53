using Shared.Client.Tokens;

namespace Shared.Client.App.Interfaces;

public interface IConfiguratorManager
{
    Credentials? GetCredentials();
    void ReloadConfiguration();
}
