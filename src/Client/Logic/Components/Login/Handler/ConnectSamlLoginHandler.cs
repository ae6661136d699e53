/*
 * Drives a SAML login through the controller. It first tries a controller login with whatever SAML
 * token is held. When that login throws HttpSeeOtherException, it creates a provider handler that
 * renews the token through the identity provider. When the provider hands back input, the handler
 * marks a provider attempt and signals the base class that processing is needed, so the next
 * HandleInputAsync pass validates again with the new token. _providerHandler and _tryProviderLogin
 * carry this state between passes and are reset by CleanUpAsync when the base class finishes.
 * Errors are written into the action's ErrorMessage and shown by requesting new input, and during
 * auto login I/O errors are rethrown.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.App;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.Extensions;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.Login.Handler;

public class ConnectSamlLoginHandler : ConnectLoginHandler<ExternalLoginAction>
{
    private readonly ProviderHandlerFactory _providerHandlerFactory;
    private readonly SamlProvider _samlProvider;

    /// <summary>
    /// Lives only for one provider interaction step. Null means no provider step is under way,
    /// which is what lets HandleInputAsync try a controller login first.
    /// </summary>
    private ProviderHandler? _providerHandler;
    /// <summary>
    /// Set when the provider handler hands back input. It tells the next HandleInputAsync pass that
    /// it is the check after a provider login, and it makes HandleCancelAsync ignore cancels.
    /// </summary>
    private bool _tryProviderLogin;

    public ConnectSamlLoginHandler(
        IActionCenter actionCenter,
        AppSettings appSettings,
        IControllerLoginApi controllerLoginApi,
        LoginData loginData,
        ProviderHandlerFactory providerHandlerFactory,
        SamlProvider provider)
        : base(actionCenter, appSettings, controllerLoginApi, loginData, new SamlAuthenticationDisplayMessages())
    {
        _providerHandlerFactory = providerHandlerFactory;
        _samlProvider = provider;
    }

    protected override async Task HandleCancelAsync(ExternalLoginAction action)
    {
        // Cancels are ignored once the provider has handed back input, or when no provider login
        // is running.
        if (_tryProviderLogin || !action.LoginInProgress)
        {
            return;
        }

        CleanProviderHandler();
        action.LoginInProgress = false;
        await RequestNewInputAsync(action).ConfigureAwait(false);
    }

    protected override Task DefaultActionDataAsync(ExternalLoginAction action)
    {
        action.Provider = _samlProvider.Name;
        return Task.CompletedTask;
    }

    protected override Task CleanUpAsync(ExternalLoginAction action)
    {
        // Called by the base FinishAsync, so a successful login also clears _tryProviderLogin.
        // HandleInputAsync relies on this to skip its final failure branch.
        _providerHandler?.CleanUp();
        _providerHandler = null;
        _tryProviderLogin = false;
        return Task.CompletedTask;
    }

    protected override bool CanAutoLogin(bool allowAutoLogin)
    {
        // Auto login needs both the caller's permission and the AutoSaml setting.
        return allowAutoLogin && AppSettings.AutoSaml;
    }

    /// <summary>
    /// Left empty, so ProcessAsync only clears the action's ErrorMessage.
    /// </summary>
    protected override void RemoveErrorMessages(ExternalLoginAction action)
    {
    }

    /// <summary>
    /// Setting AutoLoginOngoing on the action and passing authenticating as true lets this request
    /// through, even though the base class skips plain requests during auto login.
    /// </summary>
    private async Task HandleExceptionsThatCanBeRetriedAsync(ExternalLoginAction action)
    {
        action.AutoLoginOngoing = true;
        await RequestNewInputAsync(action, true).ConfigureAwait(false);
    }

    protected override async Task HandleInputAsync(ExternalLoginAction action)
    {
        try
        {
            // Provider details are fetched only while no token is held, to learn the redirect URL.
            if (string.IsNullOrEmpty(_samlProvider.Token))
            {
                ProviderNameObject providerNameObject = await FetchProviderDetailsAsync().ConfigureAwait(false);
                _samlProvider.RedirectUrl = providerNameObject.RedirectUrl;
            }
        }
        catch (IOErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
            // Outside auto login the I/O error is only recorded, and the method goes on with the
            // steps below.
            if (AutoLoginOngoing)
            {
                await HandleExceptionsThatCanBeRetriedAsync(action).ConfigureAwait(false);
                throw;
            }
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
            await RequestNewInputAsync(action).ConfigureAwait(false);
            return;
        }
        catch (Exception e)
        {
            Log.Warn($"Failed to download additional provider details: '{e.Message}'");
            action.ErrorMessage = new ErrorMessage(DisplayMessages.InternalError);
            await RequestNewInputAsync(action).ConfigureAwait(false);
            return;
        }

        // The API2 SAML handler, only lives for one user interaction step. If the browser is closed we can create it again
        // and check if the cookie/challenge is still valid. If it is, the user/password flow will be used again or use the existing cookie
        if (_providerHandler != null)
        {
            // A handler from a previous step is still alive, the login is in progress and the
            // provider has not answered yet. In that case the SAML handler retries against the
            // existing provider state instead of a new one being created.
            if (action.LoginInProgress)
            {
                if (!_tryProviderLogin)
                {
                    await RequestNewInputAsync(action).ConfigureAwait(false);

                    try
                    {
                        ((SamlHandler)_providerHandler).Retry(_samlProvider, action.LiveAppInstance);
                    }
                    catch (ErrorMessageException e)
                    {
                        Log.Warn($"SAML retry failed '{e.Message}'");
                        action.ErrorMessage = e.ErrorMessage;
                        await RequestNewInputAsync(action).ConfigureAwait(false);
                    }

                    return;
                }
            }
        }

        // ValidateLoginAsync runs only when no handler is alive, and it runs before
        // _tryProviderLogin is checked, so the pass after a provider login still validates the new
        // token. A true result means the base class has already finished.
        if (_providerHandler is null && (!await ValidateLoginAsync(action)) && !_tryProviderLogin)
        {
            // An error here means the controller login failed with an error rather than a
            // redirect, so no provider step is started.
            if (action.ErrorMessage.HasError())
            {
                await RequestNewInputAsync(action).ConfigureAwait(false);
                return;
            }

            action.LoginInProgress = true;

            _providerHandler = _providerHandlerFactory.CreateProviderHandler(_samlProvider);

            try
            {
                // The callback runs HandleSamlHandlerInputAsync when the provider step yields
                // input. The last argument passes whether auto login is running.
                await _providerHandler.RenewTokenAsync(async () => { await HandleSamlHandlerInputAsync(action).ConfigureAwait(false); }, action.LiveAppInstance, false,
                    AutoLoginOngoing).ConfigureAwait(false);
            }
            catch (IOErrorMessageException e)
            {
                Log.Warn($"SAML login failed '{e.Message}'");
                action.ErrorMessage = e.ErrorMessage;
                if (AutoLoginOngoing)
                {
                    action.AutoLoginOngoing = true;
                    await RequestNewInputAsync(action, true).ConfigureAwait(false);
                    // The exception reaches AutoLoginAsync's caller after the action has been
                    // marked for a retry.
                    throw;
                }

                action.LoginInProgress = false;
                CleanProviderHandler();
            }
            catch (ErrorMessageException e)
            {
                Log.Warn($"SAML login failed '{e.Message}'");
                action.ErrorMessage = e.ErrorMessage;
                action.LoginInProgress = false;
                CleanProviderHandler();
            }

            // Reached whether the provider step started or failed; in both cases the user is shown
            // the current state.
            await RequestNewInputAsync(action).ConfigureAwait(false);
            return;
        }

        // Only reached when validation after a provider login failed, since a successful
        // FinishAsync clears the flag in CleanUpAsync. The token is discarded, so the next try
        // fetches provider details again.
        if (_tryProviderLogin)
        {
            action.LoginInProgress = false;
            _tryProviderLogin = false;

            if (!action.ErrorMessage.HasError())
            {
                action.ErrorMessage = new ErrorMessage(DisplayMessages.PleaseContactYourAdministrator);
            }

            CleanProviderHandler();
            _samlProvider.DiscardToken();
            await RequestNewInputAsync(action).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs as the provider callback. It drops the one-step handler and completes the base task
    /// with NeedsProcessing, so a following ProcessAsync runs HandleInputAsync again with
    /// _tryProviderLogin set.
    /// </summary>
    private async Task HandleSamlHandlerInputAsync(ExternalLoginAction action)
    {
        _tryProviderLogin = true;
        action.LoginInProgress = false;

        CleanProviderHandler();

        await RequestNewInputAsync(action, true).ConfigureAwait(false);
        RequireProcessing();
    }

    private void CleanProviderHandler()
    {
        _providerHandler?.CleanUp();
        _providerHandler = null;
    }

    /// <summary>
    /// Returns true when the base class has been finished, either logged in or moved to the
    /// on-boarding OTP state. HttpSeeOtherException returns false with no error, which
    /// HandleInputAsync takes as the cue to start a provider login. Other failures return false
    /// with the action's ErrorMessage set.
    /// </summary>
    private async Task<bool> ValidateLoginAsync(ExternalLoginAction action)
    {
        try
        {
            await LoginAsync().ConfigureAwait(false);
            await FinishAsync(LoginState.LoggingIn).ConfigureAwait(false);
            return true;
        }
        catch (HttpSeeOtherException)
        {
            return false;
        }
        catch (OnBoardingOtpException e)
        {
            LoginData.OnBoardingOtpMessage = e.OtpMessage;

            try
            {
                // This recursion runs at most once more, because after the username is copied the
                // provider's username is no longer empty.
                if (!string.IsNullOrEmpty(e.Username) && string.IsNullOrEmpty(_samlProvider.Username))
                {
                    Log.Info("Couldn't get the username from the SAML Token. Will retry the on-boarding cookie for the username from the Controller");
                    _samlProvider.Username = e.Username;
                    return await ValidateLoginAsync(action);
                }

                LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                await FinishAsync(LoginState.OnBoardingOtp).ConfigureAwait(false);
                return true;
            }
            catch (ErrorMessageException ex)
            {
                action.ErrorMessage = ex.ErrorMessage;
            }
        }
        catch (IOErrorMessageException ex)
        {
            if (AutoLoginOngoing)
            {
                action.ErrorMessage = ex.ErrorMessage;
                action.AutoLoginOngoing = true;
                await RequestNewInputAsync(action, true).ConfigureAwait(false);
                throw;
            }
            action.ErrorMessage = ex.ErrorMessage;
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
        }

        return false;
    }
}
