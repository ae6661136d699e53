/*
 * Shared base for logins through the controller. LoginAsync and FetchProviderDetailsAsync both
 * first make sure the controller is initialized, then call the login API. The check and the
 * initialization run under a single-slot semaphore, so they happen once even when calls overlap.
 * LoginAsync turns an IOException into an IOErrorMessageException, which the derived handlers
 * treat as retryable during auto-login. It also records any on-boarding message on the shared
 * LoginData before rethrowing.
 */
using Shared.Client.App;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using System.IO;

namespace Shared.Client.Logic.Components.Login.Handler;

public abstract class ConnectLoginHandler<T> : LoginHandler<T> where T : class, ILoginAction, new()
{
    protected readonly AppSettings AppSettings;
    protected readonly IControllerLoginApi LoginApi;
    protected readonly LoginData LoginData;

    /// <summary>
    /// Single slot, so at most one initialization or disposal runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _lock = new (1, 1);

    private readonly AuthenticationDisplayMessages _displayMessages;

    protected ConnectLoginHandler(
        IActionCenter actionCenter, 
        AppSettings appSettings, 
        IControllerLoginApi loginApi, 
        LoginData loginData)
        : this(actionCenter, appSettings, loginApi, loginData, new AuthenticationDisplayMessages())
    {
    }

    protected ConnectLoginHandler(
        IActionCenter actionCenter, 
        AppSettings appSettings, 
        IControllerLoginApi loginApi, 
        LoginData loginData,
        AuthenticationDisplayMessages displayMessages)
        : base(actionCenter)
    {
        AppSettings = appSettings;
        LoginApi = loginApi;
        LoginData = loginData;
        _displayMessages = displayMessages;
    }

    protected async Task LoginAsync()
    {
        try
        {
            await InitializeAsync(LoginData).ConfigureAwait(false);
            await LoginApi.LoginAsync(LoginData, _displayMessages).ConfigureAwait(false);
        }
        catch (OnBoardingOtpException otpE)
        {
            // Recorded before rethrowing, so LoginData holds the message even for callers that do
            // not catch this exception.
            LoginData.OnBoardingOtpMessage = otpE.OtpMessage;
            throw;
        
        }
        catch (IOException e)
        {
            // Failed to establish a secure connection
            throw new IOErrorMessageException(DisplayMessages.CouldNotEstablishConnection);
        }
    }

    protected async Task<ProviderNameObject?> FetchProviderDetailsAsync()
    {
        await InitializeAsync(LoginData).ConfigureAwait(false);
        // Initialization comes first because the details request goes through the controller,
        // keyed by the identity provider name on LoginData.
        var providerName = LoginData.IdentityProvider.Name;
        return await LoginApi.GetProviderDetailsAsync(providerName).ConfigureAwait(false);
    }

    private async Task InitializeAsync(LoginData loginData)
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // The check sits inside the lock. Without it, two overlapping callers could both see
            // an uninitialized controller and both initialize it.
            if (LoginApi.IsControllerInitialized() == false)
            {
                LoginApi.InitializeController(loginData.ControllerUrl, null, loginData.IdentityProvider.Name, null, out _, out _, out _);
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    protected IOtpSeed InitializeOnBoardingOtpSeed() => LoginApi.InitializeOnBoardingOtpSeed();

    public override async ValueTask DisposeAsync()
    {
        // Taking the same lock makes disposal wait for any initialization that is still running.
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            await base.DisposeAsync().ConfigureAwait(false);
        }
        finally
        {
            _lock.Release();
        }
    }
}
