namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// "clientSettings" of the authorization reply: the same data as
    /// ControllerDefinedClientSettings, so the parsed contract can be handed on as it is.
    /// </summary>
    public class ClientSettingsContract : ControllerDefinedClientSettings
    {
    }
}
