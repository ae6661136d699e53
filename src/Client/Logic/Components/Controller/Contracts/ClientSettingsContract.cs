namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// JSON "clientSettings" of the authorization reply. It carries the same settings the client
    /// exposes as ControllerDefinedClientSettings, so TokenParser hands it on as that type.
    /// </summary>
    public class ClientSettingsContract : ControllerDefinedClientSettings
    {
    }
}
