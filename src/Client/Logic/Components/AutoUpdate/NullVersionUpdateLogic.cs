/*
 * A no-op update logic: it never downloads, never reports a pending update, always reports that
 * updating failed with no error message, and never raises its state event.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.AutoUpdate.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public class NullVersionUpdateLogic : IVersionUpdateLogic
    {
        public event Func<UpdateClientResult, Task>? UpdateStateChangedAsync;

        public Task<bool> TriggerVersionUpdateAsync(string url, bool forceUpdate)
        {
            return Task.FromResult(false);
        }

        public bool HasPendingVersionUpdate()
        {
            return false;
        }

        public Task<(bool Success, ErrorMessage? ErrorMessage)> StartUpdatingAsync()
        {
            return Task.FromResult<(bool Success, ErrorMessage? ErrorMessage)>((false, null));
        }
    }
}
