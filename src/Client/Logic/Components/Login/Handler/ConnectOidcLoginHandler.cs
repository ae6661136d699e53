/*
 * Runs an external OpenID Connect sign-in against the controller. A stored refresh token pre-fills
 * the action. Each HandleInputAsync pass first fetches provider details when no tokens are held.
 * It then retries an external login already waiting, validates held tokens against the controller,
 * or creates a provider handler and starts token renewal. The renewal callback
 * HandleHandlerInputAsync sets _tryProviderLogin, so the next pass treats a failed validation as a
 * rejected token. The fields _providerHandler, _tryProviderLogin, _switchUser and _blockRetry
 * carry this state from one pass to the next.
 */
using Shared.Cryptography;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler;

public class ConnectOidcLoginHandler : ConnectLoginHandler<ExternalLoginAction>
{
    private readonly ISecureStorage _secureStorage;
    private readonly ProviderHandlerFactory _providerHandlerFactory;
    private readonly OidcProvider _provider;
    /// <summary>
    /// Set once the provider callback has run. While it is set, a failed validation resets the
    /// sign-in instead of starting another provider login.
    /// </summary>
    private bool _tryProviderLogin;
    /// <summary>
    /// Keeps a switch-user request after the action's own flag is cleared, so later renewals and
    /// retries still receive it.
    /// </summary>
    private bool _switchUser;
    /// <summary>
    /// True while a renewal runs and for one second after it. During that window the retry branch
    /// is skipped.
    /// </summary>
    private bool _blockRetry;

    public ConnectOidcLoginHandler(
        IActionCenter actionCenter,
        AppSettings appSettings,
        IControllerLoginApi controllerLoginApi,
        ISecureStorage secureStorage,
        LoginData loginData,
        ProviderHandlerFactory providerHandlerFactory,
        OidcProvider provider)
        : base(actionCenter, appSettings, controllerLoginApi, loginData, new OidcAuthenticationDisplayMessages())
    {
        _secureStorage = secureStorage;
        _providerHandlerFactory = providerHandlerFactory;
        _provider = provider;
    }
    /// <summary>
    /// Lives across passes while an external login is waiting, and is null otherwise.
    /// </summary>
    private ProviderHandler? _providerHandler;

    protected override async Task HandleCancelAsync(ExternalLoginAction action)
    {
        // Cancels only while the external login is waiting for the provider. Once the callback has
        // run, LoginInProgress is false and the token check is left alone.
        if (_tryProviderLogin == false && action.LoginInProgress)
        {
            CleanProviderHandler();
            action.LoginInProgress = false;
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
        }
    }

    protected override Task DefaultActionDataAsync(ExternalLoginAction action)
    {
        try
        {
            // A FormatException leaves the action untouched, including Provider. A null token
            // clears the provider's refresh token and the username.
            var refreshToken = OidcRefreshToken.CreateFromJson(_secureStorage.FetchOidcRefreshToken(_provider.Name));
            action.Username = refreshToken?.Username;
            action.Provider = _provider.Name;
            _provider.RefreshToken = refreshToken?.RefreshToken;
        }
        catch (FormatException)
        {
            Log.Warn("Stored RefreshToken not properly formatted.");
        }
        return Task.CompletedTask;
    }

    protected override Task CleanUpAsync(ExternalLoginAction action)
    {
        _providerHandler?.CleanUp();
        _providerHandler = null;
        // _blockRetry and _switchUser are not reset here.
        _tryProviderLogin = false;
        return Task.CompletedTask;
    }

    protected override bool CanAutoLogin(bool allowAutoLogin)
    {
        return allowAutoLogin && AppSettings.AutoSaml;
    }

    protected override void RemoveErrorMessages(ExternalLoginAction action)
    {
    }

    private async Task HandleExceptionsThatCanBeRetriedAsync(ExternalLoginAction action)
    {
        // Callers rethrow the original exception afterwards, so the auto-login caller sees the
        // failure while the action is already marked for a retry.
        action.AutoLoginOngoing = true;
        await RequestNewInputAsync(action, true).ConfigureAwait(false);
    }

    protected override async Task HandleInputAsync(ExternalLoginAction action)
    {
        try
        {
            if (_provider.HasTokens == false)
            {
                // Fetches missing details only when we don't already have tokens.
                // Someone may have logged in just before us so we can miss-out on this data
                // and when we then try and fail to sign in we could pop-up again
                // without the corresponding provider URL to verify OIDC login on.
                var providerDetails = await FetchProviderDetailsAsync().ConfigureAwait(false);
                _provider.UpdateDetails(providerDetails);
            }
        }
        catch (IOErrorMessageException e)
        {
            // Outside auto-login a connection failure does not return: the error stays on the
            // action and the steps below still run. Other failures return after asking for new
            // input.
            action.ErrorMessage = e.ErrorMessage;
            if (AutoLoginOngoing)
            {
                await HandleExceptionsThatCanBeRetriedAsync(action).ConfigureAwait(false);
                throw;
            }
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
            return;
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to download additional provider details: '{ex.Message}'");
            action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
            return;
        }

        // Cancel any old instance
        if (action.SwitchUser)
        {
            // The in-memory and stored refresh tokens are cleared so the previous user's token is
            // not reused. The action flag is cleared so the request is handled only once.
            _provider.RefreshToken = null;
            action.Username = null;
            _secureStorage.RemoveOidcRefreshToken(_provider.Name);
            _switchUser = action.SwitchUser;
            action.SwitchUser = false;
        }
        // Reached when input arrives while the external login is still waiting. The existing
        // handler is asked to retry instead of a second one being created.
        if (_blockRetry == false && _providerHandler != null && action.LoginInProgress && _tryProviderLogin == false)
        {
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
            try
            {
                ((OidcHandler)_providerHandler).Retry(_switchUser, action.LiveAppInstance);
            }
            catch (ErrorMessageException e)
            {
                Log.Warn($"OIDC retry failed '{e.Message}'");
                action.ErrorMessage = e.ErrorMessage;
                await RequestNewInputAsync(action, false).ConfigureAwait(false);
            }
            return;
        }
        // ValidateLoginAsync below always runs first and returns false without contacting the
        // controller when no tokens are held. A new provider login then starts only if validation
        // failed, _tryProviderLogin is clear and no handler exists.
        Log.Debug($"providerHandler is null: {_providerHandler == null}");

        // Try to login if we have everything we need
        if (await ValidateLoginAsync(action) == false && _tryProviderLogin == false && _providerHandler == null)
        {
            // An existing error is shown instead of opening the provider, except during
            // auto-login.
            if (action.ErrorMessage.HasError() && !action.AutoLoginOngoing)
            {
                await RequestNewInputAsync(action, false).ConfigureAwait(false);
                return;
            }

            // Go to provider
            action.LoginInProgress = true;
            // This will be cleaned up after this request has been processed
            _providerHandler = _providerHandlerFactory.CreateProviderHandler(_provider, false);
            try
            {
                // Set before renewal, so a pass arriving while renewal runs skips the retry
                // branch.
                _blockRetry = true;
                if (await _providerHandler.RenewTokenAsync(
                        async () => await HandleHandlerInputAsync(action).ConfigureAwait(false),
                        action.LiveAppInstance,
                        _switchUser,
                        AutoLoginOngoing)
                        .ConfigureAwait(false))
                {
                    // On a true result the handler is released and the tokens are validated at
                    // once. Success returns, and failure falls through to the checks below.
                    _blockRetry = false;
                    CleanProviderHandler();
                    if (await ValidateLoginAsync(action))
                    {
                        return;
                    }

                    action.LoginInProgress = false;
                }
                // 1 second is the minimum retry delay due to the times that AzureAD
                // does weird stuff when auto-redirecting if it gets the request too quickly.
                Task.Delay(1000).ContinueWith(_ => _blockRetry  = false, TaskScheduler.Default);
                // After a failed renewal or validation the username is cleared only when no
                // refresh token remains.
                if (string.IsNullOrEmpty(_provider.RefreshToken))
                {
                    // Failed to validate, not elegible for retry
                    action.Username = null;
                }
            }
            catch (IOErrorMessageException e)
            {
                Log.Warn($"OIDC login failed '{e.Message}'");
                action.ErrorMessage = e.ErrorMessage;
                // Network failures during auto-login go back to the caller. Otherwise they reset
                // the attempt like the errors below.
                if (AutoLoginOngoing)
                {
                    await HandleExceptionsThatCanBeRetriedAsync(action).ConfigureAwait(false);
                    throw;
                }
                // Try again
                action.LoginInProgress = false;
                action.Username = null;
                CleanProviderHandler();
            }
            catch (ErrorMessageException e)
            {
                Log.Warn($"OIDC login failed '{e.Message}'");
                action.ErrorMessage = e.ErrorMessage;
                // Try again
                action.LoginInProgress = false;
                action.Username = null;
                CleanProviderHandler();
            }
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
        }
        else if (_tryProviderLogin)
        {
            // We have tried to log in after external auth so
            // we failed to authenticate the oidc token.

            // Reset
            action.LoginInProgress = false;
            action.Username = null;
            _tryProviderLogin = false;
            // The default message is used only when validation left no error of its own.
            if (!action.ErrorMessage.HasError())
            {
                action.ErrorMessage = new ErrorMessage(DisplayMessages.PleaseContactYourAdministrator);
            }
            CleanProviderHandler();
            _provider.DiscardToken();
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Callback handed to RenewTokenAsync. It records that the provider has returned, releases the
    /// handler, asks for input with the retry flag set, then calls RequireProcessing. On the next
    /// HandleInputAsync pass, _tryProviderLogin routes a failed validation into the reset branch
    /// instead of a new provider login.
    /// </summary>
    private async Task HandleHandlerInputAsync(ExternalLoginAction action)
    {
        _tryProviderLogin = true;
        action.LoginInProgress = false;
        CleanProviderHandler();
        // Almost anything can trigger trying token renewal again:
        // Network failure
        // Failed to open browser etc.
        // The retry's will be limited.
        await RequestNewInputAsync(action, true).ConfigureAwait(false);
        RequireProcessing();
    }

    private void CleanProviderHandler()
    {
        _providerHandler?.CleanUp();
        _providerHandler = null;
    }

    /// <summary>
    /// Returns true if validation succeeded.
    /// </summary>
    private async Task<bool> ValidateLoginAsync(ExternalLoginAction action)
    {
        // Also returns true when the login moves on to one-time-password enrolment. On false, any
        // reason is left on action.ErrorMessage.
        if (_provider.HasTokens == false)
        {
            Log.Debug("OIDC tokens missing, don't try logging in yet.");
            return false;
        }

        try
        {
            await LoginAsync().ConfigureAwait(false);
            await FinishAsync(LoginState.LoggingIn).ConfigureAwait(false);
            return true;
        }
        catch (OnBoardingOtpException otpE)
        {
            LoginData.OnBoardingOtpMessage = otpE.OtpMessage;
            try
            {
                // Example: the ID token gave no username, but the controller's on-boarding
                // exception carries one. It is copied onto the provider and the login is tried
                // again. The provider now has a username, so the second attempt cannot take this
                // branch, and the recursion stops after one level.
                if (!string.IsNullOrEmpty(otpE.Username) && string.IsNullOrEmpty(_provider.Username))
                {
                    // Get username from the on-boarding cookie token
                    // in case we didnt get the username from the "oidc login".
                    // This can happen if IdToken = false or when "preserve oidc credentials" is false
                    Log.Info("Couldn't get the username from the  IdToken. Will retry the on-boarding cookie for the username from the Controller");
                    _provider.Username = otpE.Username;
                    return await ValidateLoginAsync(action);
                }
                else
                {
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                    await FinishAsync(LoginState.OnBoardingOtp).ConfigureAwait(false);
                    return true;
                }
            }
            catch (ErrorMessageException ex)
            {
                action.ErrorMessage = ex.ErrorMessage;
                return false;
            }
        }
        catch (IOErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
            // As in HandleInputAsync, only auto-login rethrows. Otherwise false lets the caller
            // choose between a new provider login and a reset.
            if (AutoLoginOngoing)
            {
                await HandleExceptionsThatCanBeRetriedAsync(action).ConfigureAwait(false);
                throw;
            }
            return false;
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
            return false;
        }
    }
}
