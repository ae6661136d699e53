/*
 * Signs a user in with a username and password, either typed in or read back from secure storage
 * under the current settings profile. DefaultActionDataAsync pre-fills the action from storage.
 * HandleInputAsync builds Credentials, puts them on the shared CredentialProvider and calls the
 * base LoginAsync. StoreSettings then saves the remember-me choice and either stores or deletes
 * the credentials. Every pass ends in FinishAsync with LoggingIn or OnBoardingOtp, or in a new
 * input request carrying an error message.
 */
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Cryptography;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler;

public class ConnectCredentialsLoginHandler : ConnectLoginHandler<CredentialsLoginAction>
{
    private readonly ISecureStorage _secureStorage;
    private readonly ISettingsManager _settingsManager;
    private readonly CredentialProvider _provider;

    public ConnectCredentialsLoginHandler(
        IActionCenter actionCenter,
        AppSettings appSettings,
        IControllerLoginApi controllerLoginApi,
        ISecureStorage secureStorage,
        ISettingsManager settingsManager,
        LoginData loginData,
        CredentialProvider provider)
        : base(actionCenter, appSettings, controllerLoginApi, loginData)
    {
        _secureStorage = secureStorage;
        _settingsManager = settingsManager;
        _provider = provider;
    }

    protected override Task HandleCancelAsync(CredentialsLoginAction action)
    {
        return Task.CompletedTask;
    }

    protected override Task DefaultActionDataAsync(CredentialsLoginAction action)
    {
        action.RememberMe = _provider.RememberMe;
        var storedCredentials = _secureStorage.FetchCredentials(_settingsManager.Profile);
        action.Username = storedCredentials?.Username;
        action.Password = storedCredentials?.SecurePassword;
        action.UseStoredCredentials = LoginData.UseStoredCredentials;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Auto-login is always allowed for the service profile. A web profile needs only stored
    /// credentials, and any other profile also needs the caller's permission and a remembered
    /// sign-in.
    /// </summary>
    protected override bool CanAutoLogin(bool allowAutoLogin)
    {
        var hasStoredCredentials = _secureStorage.HasCredentials(_settingsManager.Profile);
        return _settingsManager.IsService ||
               (_settingsManager.IsWeb && hasStoredCredentials) ||
               (hasStoredCredentials && allowAutoLogin && _provider.RememberMe);
    }

    protected override void RemoveErrorMessages(CredentialsLoginAction action)
    {
    }

    protected override async Task HandleInputAsync(CredentialsLoginAction action)
    {
        var username = action.Username;
        // The password is cloned into a local this method owns, and the action's copy is disposed
        // at once, so the action no longer holds the secret whichever path the method takes.
        using var password = action.Password?.Clone() ?? SecureBytes.Empty;
        action.Password?.Dispose();

        // This reads as "no username, or an empty typed password". With UseStoredCredentials an
        // empty typed password passes, because the stored one is fetched below.
        if (string.IsNullOrEmpty(username) || !action.UseStoredCredentials && password.Length == 0)
        {
            Log.Debug("No credentials provided.");
            // An automatic sign-in without credentials (the service's, whose come from its
            // configuration) tried nothing, so the prompt that follows carries no error.
            action.ErrorMessage = AutoLoginOngoing ? null : new ErrorMessage(new AuthenticationDisplayMessages().AuthenticationFailed, 0);
            await RequestNewInputAsync(action, false).ConfigureAwait(false);
            return;
        }

        // If the profile has no stored entry this is null, and the Credentials below get an empty
        // password instead of failing here.
        var loginPassword = action.UseStoredCredentials
            ? _secureStorage.FetchCredentials(_settingsManager.Profile)?.SecurePassword
            : password;
        // Cloned again because the local password is disposed when the method returns, while the
        // Credentials stay on the provider.
        var credentials = new Credentials(username, loginPassword?.Clone() ?? new SecureBytes(Array.Empty<byte>()));
        // Assigned before LoginAsync, which itself takes no credentials as arguments.
        _provider.Credentials = credentials;
        ErrorMessage? errorMessage;
        try
        {
            await LoginAsync();
            StoreSettings(action, credentials);
            await FinishAsync(LoginState.LoggingIn).ConfigureAwait(false);
            return;
        }
        catch (OnBoardingOtpException e)
        {
            LoginData.OnBoardingOtpMessage = e.OtpMessage;
            // Enrolment means the controller accepted the credentials, so settings and credentials
            // are saved before the seed is set up. If seed setup fails, the error is shown but the
            // saved credentials remain.
            StoreSettings(action, credentials);
            try
            {
                LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                await FinishAsync(LoginState.OnBoardingOtp).ConfigureAwait(false);
                return;
            }
            catch (ErrorMessageException ex)
            {
                errorMessage = ex.ErrorMessage;
            }
        }
        catch (IOErrorMessageException ioe)
        {
            // During auto-login a connection failure is rethrown to the caller after a
            // retry-marked input request. Otherwise it is shown like any other error.
            if (AutoLoginOngoing)
            {
                action.ErrorMessage = ioe.ErrorMessage;
                action.AutoLoginOngoing = true;
                await RequestNewInputAsync(action, true).ConfigureAwait(false);
                throw;
            }
            errorMessage = ioe.ErrorMessage;
        }
        catch (ErrorMessageException e)
        {
            errorMessage = e.ErrorMessage;
        }

        action.ErrorMessage = errorMessage;
        await RequestNewInputAsync(action, false).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves the remember-me decision with the identity provider, then makes secure storage match
    /// it.
    /// </summary>
    private void StoreSettings(CredentialsLoginAction action, Credentials credentials)
    {
        if (_settingsManager.IsService)
        {
            // Service profile does not store settings or credentials
            return;
        }
        if (LoginData.ForceKeepMeSignedIn.HasValue)
        {
            // Example: with ForceKeepMeSignedIn at Disabled, RememberMe becomes false and the
            // stored credentials are removed below, even if the user ticked the box. Only Show
            // lets the user's choice through, and any other value keeps the current setting.
            _provider.RememberMe = LoginData.ForceKeepMeSignedIn.Value switch
            {
                Toggle.Enabled => true,
                Toggle.Disabled => false,
                Toggle.Show => action.RememberMe,
                _ => _provider.RememberMe,
            };
        }
        else
        {
            _provider.RememberMe = action.RememberMe;
        }

        AppSettings.Setup.UpdateIdentityProvider(_provider);

        if (_provider.RememberMe)
        {
            _secureStorage.StoreCredentials(credentials, _settingsManager.Profile);
        }
        else
        {
            _secureStorage.RemoveCredentials(_settingsManager.Profile);
        }
    }
}
