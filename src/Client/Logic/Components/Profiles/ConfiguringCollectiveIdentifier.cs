namespace Shared.Client.Logic.Components.Profiles;

public class ConfiguringCollectiveIdentifier
{
    public ConfiguringCollectiveIdentifier(string caFingerprint, string controllerHost)
    {
    }
}
