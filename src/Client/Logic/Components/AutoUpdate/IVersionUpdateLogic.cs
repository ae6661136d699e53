/*
 * Declares update logic that is triggered with a URL and a force flag, can report a pending
 * update, and starts updating. The start returns success or an error message, and state changes
 * arrive through an async event.
 */
using Shared.Client.Logic.Components.AutoUpdate.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public interface IVersionUpdateLogic
    {
        event Func<UpdateClientResult, Task>? UpdateStateChangedAsync;
        Task<bool> TriggerVersionUpdateAsync(string url, bool forceUpdate);
        bool HasPendingVersionUpdate();
        Task<(bool Success, ErrorMessage? ErrorMessage)> StartUpdatingAsync();
    }
}
