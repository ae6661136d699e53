/*
 * Carries one update state change to subscribers. The first constructor always means Complete and
 * carries the action that starts the update, plus an optional link; the second carries only a
 * state, leaving the action and link null.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.AutoUpdate.Types
{

    public class UpdateClientResult
    {
        public UpdateClientState State { get; }
        public Func<Task<(bool Success, ErrorMessage? ErrorMessage)>>? StartUpdateActionAsync { get; }
        public string? UpdateLink { get; }

        public bool IsUpgradableGnomeSoftware { get; }

        public UpdateClientResult(Func<Task<(bool Success, ErrorMessage? ErrorMessage)>> startUpdatingAsync, string? updateLink, bool isUpgradableGnomeSoftware = false)
        {
            State = UpdateClientState.Complete;
            StartUpdateActionAsync = startUpdatingAsync;
            UpdateLink = updateLink;
            IsUpgradableGnomeSoftware = isUpgradableGnomeSoftware;
        }

        public UpdateClientResult(UpdateClientState state)
        {
            State = state;
        }
    }
}
