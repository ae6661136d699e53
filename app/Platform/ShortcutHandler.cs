using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Utility;

namespace Client.Platform;

/// <summary>
/// Opens app shortcuts in this machine's browser or URL handler. The web client hands every link
/// to its UI instead, since the machine it runs on is not the user's. A link the desktop client
/// cannot open here is not handled.
/// </summary>
public class ShortcutHandler(bool openLinksInUi) : IShortcutHandler
{
    public event Action<string>? WeblinkActivated;

    public bool HandleUrl(string uri)
    {
        if (!openLinksInUi)
        {
            try
            {
                return ProcessExecution.OpenUrl(uri);
            }
            catch (ErrorMessageException)
            {
                // OpenUrl logged the failure.
                return false;
            }
        }

        WeblinkActivated?.Invoke(uri);
        return WeblinkActivated != null;
    }
}
