using Shared.Base.Types;
using Shared.Client.App.Configuration;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login;

/// <summary>
/// Runs the sign-in of a session, one pass per loop tick, until it is done. A handler for the
/// profile's identity provider first tries to sign in by itself (retried with a growing pause while
/// the controller cannot be reached, until the user stops it), then asks the user through its
/// login action. A handler's step runs as a task kept across ticks: it ends when the user answered
/// (NeedsProcessing, then the handler processes the answer), when the sign-in is done (LoggingIn),
/// when the controller asks for a second factor (OnBoardingOtp, handled by the on-boarding handler)
/// or when the user goes back (Login, the sign-in starts over).
/// </summary>
public class LoginLogic : IAsyncDisposable
{
    private readonly LoginHandlerFactory _loginHandlerFactory;
    private readonly LoginData _loginData;
    private readonly IActionCenterSession? _actionCenterSession;
    private readonly Func<bool> _autoLoginEnabledProvider;
    private readonly bool _keepActionData;
    private readonly RetryTimer _autoLoginRetry = TimeoutSettings.CreateBackoffTimeout();

    private ILoginHandler? _handler;
    private Task<LoginHandlerResult>? _step;
    private ErrorMessage? _errorMessage;
    private bool _started;
    private bool _autoLoginDone;
    private bool _autoLoginUnreachable;

    /// <summary>
    /// keepActionData keeps the on-boarding message and seed an earlier sign-in left in LoginData;
    /// otherwise a new sign-in starts without them.
    /// </summary>
    public LoginLogic(LoginHandlerFactory loginHandlerFactory, ControllerLoginApi controllerLoginApi, LoginData loginData, IActionCenter actionCenter, Func<bool> autoLoginEnabledProvider, bool keepActionData)
    {
        _loginHandlerFactory = loginHandlerFactory;
        _loginData = loginData;
        _autoLoginEnabledProvider = autoLoginEnabledProvider;
        _keepActionData = keepActionData;
        _actionCenterSession = actionCenter as IActionCenterSession;
        if (_actionCenterSession != null)
        {
            _actionCenterSession.OnAutoLoginCancelledAsync += HandleAutoLoginCancelledAsync;
        }
    }

    /// <summary>
    /// True once signed in. The logout error goes with the first request to the user.
    /// </summary>
    public async Task<bool> ProcessAsync(ErrorMessage? logoutErrorMessage, bool removeCredentials, Time currentTime)
    {
        if (!_started)
        {
            _started = true;
            _loginData.UseStoredCredentials = !removeCredentials;
            if (!_keepActionData)
            {
                _loginData.OnBoardingOtpMessage = null;
                _loginData.OnBoardingOtpSeed = null;
            }
        }

        if (_step == null && !await StartAsync(logoutErrorMessage, currentTime).ConfigureAwait(false))
        {
            return false;
        }

        while (_step is { IsCompleted: true })
        {
            var step = _step;
            _step = null;
            LoginHandlerResult result;
            try
            {
                result = await step.ConfigureAwait(false);
            }
            catch (ErrorMessageException e)
            {
                result = new LoginHandlerResult(LoginState.Login, e.ErrorMessage);
            }

            if (await HandleResultAsync(result).ConfigureAwait(false))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// False while the automatic sign-in waits to be tried again.
    /// </summary>
    private async Task<bool> StartAsync(ErrorMessage? logoutErrorMessage, Time currentTime)
    {
        if (!_autoLoginDone && !_autoLoginRetry.HasTimedOut(currentTime))
        {
            return false;
        }

        _handler ??= _loginHandlerFactory.CreateLoginHandler(_loginData);
        if (!_autoLoginDone)
        {
            try
            {
                var (success, result) = await _handler.AutoLoginAsync(_autoLoginEnabledProvider()).ConfigureAwait(false);
                _autoLoginDone = true;
                if (success)
                {
                    _step = Task.FromResult(result!);
                    return true;
                }
                _errorMessage = result?.ErrorMessage;
            }
            catch (IOErrorMessageException e)
            {
                Log.Info($"Automatic sign-in could not reach the controller, trying again: {e.Message}");
                _autoLoginUnreachable = true;
                _errorMessage = e.ErrorMessage;
                _autoLoginRetry.RestartTimer(currentTime);
                return false;
            }
        }

        if (_autoLoginUnreachable)
        {
            // The handler of the failed automatic sign-in is dropped; the user gets a fresh one.
            _autoLoginUnreachable = false;
            await DisposeHandlerAsync().ConfigureAwait(false);
            _handler = _loginHandlerFactory.CreateLoginHandler(_loginData);
        }

        _step = _handler.StartAsync(_errorMessage!, logoutErrorMessage);
        _errorMessage = null;
        return true;
    }

    private async Task<bool> HandleResultAsync(LoginHandlerResult result)
    {
        Log.Debug($"Login step ended with '{result.LoginState}'.");
        switch (result.LoginState)
        {
            case LoginState.NeedsProcessing:
                _step = _handler!.ProcessAsync();
                return false;

            case LoginState.LoggingIn:
                await DisposeHandlerAsync().ConfigureAwait(false);
                return true;

            case LoginState.OnBoardingOtp:
                await DisposeHandlerAsync().ConfigureAwait(false);
                _handler = _loginHandlerFactory.CreateOnBoardingHandler(_loginData);
                _step = _handler.StartAsync();
                return false;

            default:
                // Login or Setup: the sign-in starts over and asks the user again.
                await DisposeHandlerAsync().ConfigureAwait(false);
                _errorMessage = result.ErrorMessage;
                return false;
        }
    }

    private Task HandleAutoLoginCancelledAsync()
    {
        Log.Info("Automatic sign-in cancelled.");
        _autoLoginDone = true;
        _autoLoginRetry.Reset();
        return Task.CompletedTask;
    }

    private async Task DisposeHandlerAsync()
    {
        var handler = _handler;
        _handler = null;
        if (handler != null)
        {
            await handler.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Removes the login action. Processed again, the sign-in starts over.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_actionCenterSession != null)
        {
            _actionCenterSession.OnAutoLoginCancelledAsync -= HandleAutoLoginCancelledAsync;
        }
        _step = null;
        await DisposeHandlerAsync().ConfigureAwait(false);
    }
}
