/*
 * Handles a URL and returns a flag for it, and raises an event when a weblink is activated.
 */
namespace Shared.Client.Logic.Components.ClientApps.Interfaces;

public interface IShortcutHandler
{
    event Action<string>? WeblinkActivated;
    bool HandleUrl(string uri);
}
