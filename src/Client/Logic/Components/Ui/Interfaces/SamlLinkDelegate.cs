/*
 * Callback signature for a SAML link, with an optional live app instance id.
 */
namespace Shared.Client.Logic.Components.Ui.Interfaces
{
    public delegate void SamlLinkDelegate(string url, Guid? liveAppInstance);
}
