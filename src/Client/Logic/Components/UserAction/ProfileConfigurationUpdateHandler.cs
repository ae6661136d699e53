/*
 * Applies a profile configuration update once the user confirms it, and keeps only the newest
 * pending update. The first consumable creates the prompt. Later consumables that arrive before
 * confirmation only replace _profileConfigurationUpdate, so confirming applies the latest data.
 * ProcessAsync starts the apply in a background task and polls it by re-queueing the action until
 * the task ends. It then removes the prompt on success, or asks again with an error on failure.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction;

public class ProfileConfigurationUpdateHandler : UserActionLifeCycleHandler
{
    /// <summary>
    /// Not null while a prompt is pending; cleared only after a successful apply of this update.
    /// </summary>
    private ProfileConfigurationUpdateConsumable _profileConfigurationUpdate;
    /// <summary>
    /// The ??= below reuses a running task across polls, so only one apply runs at a time. It
    /// ends with the update it applied.
    /// </summary>
    private Task<ProfileConfigurationUpdateConsumable> _applyConfigurationTask;

    public ProfileConfigurationUpdateHandler(UserActionLifeCycleLogic logic) : base(logic)
    {
    }

    public override async Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        if (consumable is not ProfileConfigurationUpdateConsumable profileConfigurationUpdate) return;

        if (_profileConfigurationUpdate is null)
        {
            Log.Info($"Creating update profile configuration action");
            _profileConfigurationUpdate = profileConfigurationUpdate;

            var action = new ProfileConfigurationUpdateAction();
            await RequestActionAsync(action, props).ConfigureAwait(false);
        }
        else
        {
            Log.Debug($"Updating existing update profile configuration action");
            _profileConfigurationUpdate = profileConfigurationUpdate;
        }
    }

    public override async Task ProcessAsync(IUserAction action)
    {
        if (action is not ProfileConfigurationUpdateAction profileConfigurationUpdateAction ||
            _profileConfigurationUpdate is null) return;

        _applyConfigurationTask ??= Task.Run(async () =>
        {
            var update = _profileConfigurationUpdate;
            Log.Info("Trigger profile configuration update");
            await update.ApplyProfileConfigurationAsync();
            // Clears any error left from an earlier failed attempt.
            profileConfigurationUpdateAction.ErrorMessage = null;
            return update;
        });

        // While the task is still running, the else branch re-queues the action, so ProcessAsync
        // runs again later to check.
        if (_applyConfigurationTask.IsCompletedSuccessfully)
        {
            Log.Info("Profile configuration update successfully applied");
            var applied = _applyConfigurationTask.Result;
            _applyConfigurationTask = null;
            if (applied != _profileConfigurationUpdate)
            {
                // A newer update arrived meanwhile: it stays pending, and the prompt asks for it.
                await Logic.RequestNewInputAsync(profileConfigurationUpdateAction).ConfigureAwait(false);
                return;
            }
            _profileConfigurationUpdate = null;
            await Logic.RemoveRequestAsync(profileConfigurationUpdateAction).ConfigureAwait(false);
        } else if (_applyConfigurationTask.IsFaulted || _applyConfigurationTask.IsCanceled)
        {
            // Unwraps the AggregateException to its inner exception when there is one.
            var innerException = _applyConfigurationTask.Exception?.InnerException ?? _applyConfigurationTask.Exception;
            // Only an ErrorMessageException's text reaches the user; any other failure shows the
            // generic contact-admin message.
            var errorMessage = innerException is ErrorMessageException errorMessageException 
                ? $"{DisplayMessages.InvalidConfigurationUpdate}: {errorMessageException.Message}"
                : DisplayMessages.InvalidConfigurationUpdateContactAdmin;
            
            Log.Error($"Failed to apply profile configuration: {innerException?.Message ?? "Unknown reason"}");
            profileConfigurationUpdateAction.ErrorMessage = new ErrorMessage(errorMessage);
            // The pending update is kept and the task is cleared, so the next confirmation starts
            // a fresh attempt with the same data.
            _applyConfigurationTask = null;
            await Logic.RequestNewInputAsync(profileConfigurationUpdateAction).ConfigureAwait(false);
        }
        else
        {
            Logic.EnqueueAction(profileConfigurationUpdateAction);
        }
    }
}
