/*
 * Base class for all user-action handlers. ConsumeAsync turns an incoming consumable into a
 * prompt, and ProcessAsync handles the user's answer; both do nothing by default.
 * RequestActionAsync is the single way to show a prompt. If a prompt with the same id is already
 * shown, only its properties and group ids are merged in. A new prompt gets state and cancel hooks
 * and its first input request. The shared Logic object tracks shown actions and the queue that
 * drives ProcessAsync.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Debug;

namespace Shared.Client.Logic.Components.UserAction;

public abstract class UserActionLifeCycleHandler
{
    protected readonly UserActionLifeCycleLogic Logic;

    protected UserActionLifeCycleHandler(UserActionLifeCycleLogic logic)
    {
        Logic = logic;
    }

    public virtual Task ConsumeAsync(IConsumable consumable, ConsumableProperties props)
    {
        return Task.CompletedTask;
    }

    public virtual Task ProcessAsync(IUserAction action)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Group ids are appended without duplicates, and the display name replaces Source only when it
    /// is not empty.
    /// </summary>
    private async Task UpdateConsumablePropsAsync(IUserAction action,
        ConsumableProperties props, System.Collections.Generic.List<string> groupIds)
    {
        var update = false;
        if (props is not null)
        {
            action.ShowFullscreen = props.ShowFullscreen;
            action.Source = string.IsNullOrEmpty(props.DisplayName) ? action.Source : props.DisplayName;
            action.Dismissable = props.Dismissible;
            update = true;
        }

        if (groupIds is not null)
        {
            foreach (var groupId in groupIds)
            {
                if (!action.GroupIds.Contains(groupId))
                {
                    action.GroupIds.Add(groupId);
                }
            }

            update = true;
        }

        if (!update) return;

        // Pushes the changes once and keeps the current processing state.
        await Logic.RequestNewInputAsync(action, inProgress: action.Processing).ConfigureAwait(false);

        // A fullscreen push is followed by a second push with the flag cleared, so later pushes of
        // this action are not fullscreen.
        if (props is null || !props.ShowFullscreen)
            return;

        action.ShowFullscreen = false;
        await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
    }

    protected async Task RequestActionAsync(IUserAction action, ConsumableProperties props)
    {
        // The new action object is dropped here and gets no hooks; only its group ids and the
        // props carry over.
        if (Logic.GetActionWithLock(action.Id, out var existingAction))
        {
            // Update props in case we got another message of the same type
            await UpdateConsumablePropsAsync(existingAction, props, action.GroupIds).ConfigureAwait(false);
            return;
        }

        // Passes no group ids, because a new action already carries its own.
        await UpdateConsumablePropsAsync(action, props, null).ConfigureAwait(false);

        action.OnStateUpdated += () =>
        {
            var state = action.State;
            //  Recreate action processing
            if (state is ActionState.UserInputReceived)
            {
                // Marks the action as processing and queues it, which leads to ProcessAsync being
                // run for it.
                action.Processing = true;
                Logic.EnqueueAction(action);
            }

            if (state is ActionState.Done)
            {
                // Ends the listener when the action reaches Done.
                Logic.FinishUserActionListener();
            }
        };

        action.OnCancelAsync += async () => { await RemoveCancelledActionAsync(action).ConfigureAwait(false); };
        await InitiateActionAsync(action).ConfigureAwait(false);
    }

    protected virtual Task InitiateActionAsync(IUserAction action)
    {
        // By default, this is not overriden in any deriving classes, but in case we'd want to change how the first input gets delivered.
        return Logic.RequestNewInputAsync(action);
    }

    protected async Task RemoveCancelledActionAsync(IUserAction action)
    {
        // The regex splits the camel-case type name into words, e.g. PasswordExpirationAction
        // becomes "Password Expiration Action".
        Log.Info($"{Regex.Replace(action.GetType().Name,
                "([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", "$1 ")} with message '{action.Message}' has been cancelled by the user.");

        await Logic.RemoveRequestAsync(action).ConfigureAwait(false);
        Logic.FinishUserActionListener();
    }

    protected async Task ShowSuccessfulFeedbackAsync(IUserAction action)
    {
        action.ShowSuccessfulCheck = true;
        await Logic.RequestNewInputAsync(action).ConfigureAwait(false);
        // Not awaited: after 2000 ms the prompt is removed and the listener finished, while the
        // caller has already returned.
        _ = Task.Delay(2000).ContinueWith(async _ =>
        {
            await Logic.RemoveRequestAsync(action).ConfigureAwait(false);
            Logic.FinishUserActionListener();
        }, TaskScheduler.Default).Unwrap();
    }
}
