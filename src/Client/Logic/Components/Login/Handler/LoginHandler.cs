/*
 * Base for login handlers that share one reusable action object with the UI through an action
 * center and report the outcome through a TaskCompletionSource. StartAsync subscribes to the
 * action's input and cancel events, requests input and waits. User input completes the task with
 * NeedsProcessing, after which ProcessAsync swaps in a fresh task source and runs the subclass's
 * HandleInputAsync. FinishAsync unsubscribes, lets the subclass clean up, removes the request and
 * completes the task with the final state. AutoLoginAsync runs the same input handling directly,
 * without waiting for the UI.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Login.Handler;

public abstract class LoginHandler<T> : ILoginHandler, IAsyncDisposable where T : class, ILoginAction, new()
{
    protected readonly IActionCenter ActionCenter;
    private readonly T _consumerLoginAction;
    /// <summary>
    /// While true, RequestNewInputAsync drops requests not marked authenticating, so the UI is not
    /// prompted during auto login.
    /// </summary>
    protected bool AutoLoginOngoing;
    /// <summary>
    /// Completed by FinishAsync or RequireProcessing. TrySetResult keeps only the first result, and
    /// ProcessAsync replaces the source for each new pass.
    /// </summary>
    private TaskCompletionSource<LoginHandlerResult> _taskSource;

    protected LoginHandler(IActionCenter actionCenter)
    {
        ActionCenter = actionCenter;
        _consumerLoginAction = new T();
        _taskSource = new TaskCompletionSource<LoginHandlerResult>();
    }

    public async Task<(bool success, LoginHandlerResult? loginResult)> AutoLoginAsync(bool allowAutoLogin)
    {
        LoginHandlerResult? loginResult = null;
        if (!CanAutoLogin(allowAutoLogin))
        {
            Log.Debug("Autologin not possible");
            return (false, loginResult);
        }

        AutoLoginOngoing = true;

        await DefaultActionDataAsync(_consumerLoginAction).ConfigureAwait(false);
        _consumerLoginAction.SetAutoLoginOngoingIfApplicable(true);
        // Passing authenticating as true gets past the auto login guard in RequestNewInputAsync.
        await RequestNewInputAsync(_consumerLoginAction, true).ConfigureAwait(false);

        try
        {
            // The action's events are not subscribed here, so input is handled only in this one
            // direct pass.
            await HandleInputAsync(_consumerLoginAction);
        }
        finally
        {
            // Reset even when HandleInputAsync throws; the exception still reaches the caller.
            AutoLoginOngoing = false;
            _consumerLoginAction.SetAutoLoginOngoingIfApplicable(false);
        }

        // An unfinished task means the subclass wanted user input, so the caller gets the Login
        // state with the current error.
        if (!_taskSource.Task.IsCompleted)
        {
            Log.Debug("Task could not complete on autologin");
            loginResult = new LoginHandlerResult(LoginState.Login, _consumerLoginAction.ErrorMessage);
            return (false, loginResult);
        }

        try
        {
            loginResult = await _taskSource.Task;
            Log.Debug($"Task completed on autologin with next state '{loginResult}'");
            // NeedsProcessing counts as a failure, for example when a provider step asked for
            // another pass.
            return (loginResult.LoginState != LoginState.NeedsProcessing, loginResult);
        }
        catch (TaskCanceledException)
        {
            return (false, loginResult);
        }
    }

    public async Task<LoginHandlerResult> StartAsync()
    {
        await DefaultActionDataAsync(_consumerLoginAction).ConfigureAwait(false);

        _consumerLoginAction.OnUserInputAsync += HandleActionUserInputAsync;
        _consumerLoginAction.OnCancelAsync += HandleActionCancelAsync;

        await RequestNewInputAsync(_consumerLoginAction).ConfigureAwait(false);

        // Cleared after the request, so the logout error goes out with the first request only.
        _consumerLoginAction.LogoutErrorMessage = null;
        return await _taskSource.Task.ConfigureAwait(false);
    }

    public Task<LoginHandlerResult> StartAsync(ErrorMessage errorMessage, ErrorMessage? logoutErrorMessage = null)
    {
        Log.Info($"User input required for '{GetType().Name}'.");
        _consumerLoginAction.ErrorMessage = errorMessage;
        _consumerLoginAction.LogoutErrorMessage = logoutErrorMessage;
        return StartAsync();
    }

    public async Task<LoginHandlerResult> ProcessAsync()
    {
        RemoveErrorMessagesInternal(_consumerLoginAction);

        // Created before HandleInputAsync, so any result the subclass sets lands on the source
        // awaited below.
        _taskSource = new TaskCompletionSource<LoginHandlerResult>();
        await HandleInputAsync(_consumerLoginAction);
        return await _taskSource.Task;
    }

    private async Task HandleActionUserInputAsync()
    {
        if (_consumerLoginAction.GoToLogin)
        {
            await FinishAsync(LoginState.Login).ConfigureAwait(false);
            return;
        }

        Log.Debug("Process new action data");
        // Marks the action as authenticating while the caller processes the new data.
        await RequestNewInputAsync(_consumerLoginAction, true).ConfigureAwait(false);
        RequireProcessing();
    }

    protected void RequireProcessing()
    {
        _taskSource.TrySetResult(new LoginHandlerResult(LoginState.NeedsProcessing));
    }

    private async Task HandleActionCancelAsync()
    {
        Log.Debug("Process cancel for action");
        await RequestNewInputAsync(_consumerLoginAction, true).ConfigureAwait(false);
        await HandleCancelAsync(_consumerLoginAction).ConfigureAwait(false);
    }

    public virtual async ValueTask DisposeAsync()
    {
        // Does not change the result if the task has already completed, but it still unsubscribes,
        // cleans up and removes the request.
        await FinishAsync(LoginState.Setup).ConfigureAwait(false);
    }

    protected abstract bool CanAutoLogin(bool allowAutoLogin);

    protected abstract Task HandleInputAsync(T action);
    protected abstract Task HandleCancelAsync(T action);
    protected abstract Task DefaultActionDataAsync(T action);
    protected abstract void RemoveErrorMessages(T action);

    protected Task FinishAsync(LoginState state)
    {
        return FinishAsync(new LoginHandlerResult(state));
    }

    protected async Task FinishAsync(LoginHandlerResult result)
    {
        Log.Debug($"Finish handler with new state '{result.LoginState}'");

        // Unsubscribed first, so no further UI events reach a finished handler.
        _consumerLoginAction.OnUserInputAsync -= HandleActionUserInputAsync;
        _consumerLoginAction.OnCancelAsync -= HandleActionCancelAsync;

        await CleanUpAsync(_consumerLoginAction).ConfigureAwait(false);
        await ActionCenter.RemoveRequestAsync(_consumerLoginAction).ConfigureAwait(false);
        _taskSource.TrySetResult(result);
    }

    protected virtual Task CleanUpAsync(T action)
    {
        return Task.CompletedTask;
    }

    protected async Task RequestNewInputAsync(T action, bool authenticating = false)
    {
        if (AutoLoginOngoing && !authenticating)
        {
            Log.Debug("No action data requested because autostart is ongoing");
            return;
        }

        Log.Debug($"Request new data for action '{action.PrintClassName()}'");

        action.Authenticating = authenticating;
        await ActionCenter.RequestNewInputAsync(action).ConfigureAwait(false);
    }

    private void RemoveErrorMessagesInternal(T action)
    {
        // Clears the common field here; subclasses clear their own extra fields in
        // RemoveErrorMessages.
        action.ErrorMessage = null;
        RemoveErrorMessages(action);
    }
}
