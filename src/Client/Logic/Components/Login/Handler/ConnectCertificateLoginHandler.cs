/*
 * Signs a user in with a certificate. The certificates come from the PKCS#12 file, or the folder
 * of them, that the settings name. The user picks one by its thumbprint; a key protected by a PIN
 * asks for it (ShowPinUi) and is checked before the controller is asked. A PIN is cached with the
 * certificate only while PIN caching is on.
 */
using System.Security.Cryptography;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Login.Handler;

public class ConnectCertificateLoginHandler : ConnectLoginHandler<CertificateLoginAction>
{
    private readonly ISettingsManager _settingsManager;
    private readonly CertificateProvider _provider;

    public ConnectCertificateLoginHandler(
        IActionCenter actionCenter,
        AppSettings appSettings,
        IControllerLoginApi controllerLoginApi,
        ISettingsManager settingsManager,
        LoginData loginData,
        CertificateProvider provider)
        : base(actionCenter, appSettings, controllerLoginApi, loginData, new CertificateAuthenticationDisplayMessages())
    {
        _settingsManager = settingsManager;
        _provider = provider;
    }

    /// <summary>
    /// The certificate of the last sign-in keeps its cached PIN, so it stays the one in the list.
    /// </summary>
    protected override Task DefaultActionDataAsync(CertificateLoginAction action)
    {
        var certificates = SecureCertificate.Load(_settingsManager.CertificatesPath);
        var index = certificates.FindIndex(c => c.Id == _provider.SecureCertificate.Id);
        if (index >= 0)
        {
            certificates[index] = _provider.SecureCertificate;
        }

        action.Certificates = certificates;
        action.SelectedCertificate = index >= 0 ? _provider.SecureCertificate : certificates.Count == 1 ? certificates[0] : null;
        action.UsePinCaching = AppSettings.PinCaching;
        action.ShowPinUi = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the certificate of the last sign-in, when it needs no PIN from the user.
    /// </summary>
    protected override bool CanAutoLogin(bool allowAutoLogin)
    {
        var certificate = _provider.SecureCertificate;
        return allowAutoLogin && certificate.Id != "" && (!certificate.NeedsPin || certificate.HasPin);
    }

    protected override async Task HandleCancelAsync(CertificateLoginAction action)
    {
        action.Pin = null;
        action.ShowPinUi = false;
        await RequestNewInputAsync(action).ConfigureAwait(false);
    }

    protected override void RemoveErrorMessages(CertificateLoginAction action)
    {
    }

    protected override async Task HandleInputAsync(CertificateLoginAction action)
    {
        if (action.Refresh)
        {
            action.Refresh = false;
            await DefaultActionDataAsync(action).ConfigureAwait(false);
            await RequestNewInputAsync(action).ConfigureAwait(false);
            return;
        }

        if (action.CleanPin)
        {
            // Another certificate was chosen: a PIN typed for the previous one is not for it.
            action.CleanPin = false;
            action.Pin = null;
        }

        var certificate = action.SelectedCertificate;
        ErrorMessage? errorMessage = null;
        if (action.CancelPinUi)
        {
            action.CancelPinUi = false;
            action.ShowPinUi = false;
            errorMessage = new ErrorMessage(DisplayMessages.CertificateCancelled);
        }
        else if (certificate == null)
        {
            errorMessage = new ErrorMessage(DisplayMessages.CertificateNotFound);
        }
        else if (certificate.NeedsPin && !certificate.HasPin && !TryUnlock(action, certificate, out errorMessage))
        {
            Log.Debug("The certificate's PIN is needed.");
        }
        else
        {
            action.Pin = null;
            action.ShowPinUi = false;
            _provider.SecureCertificate = certificate;
            try
            {
                await LoginAsync().ConfigureAwait(false);
                ForgetPinUnlessCached(action, certificate);
                await FinishAsync(LoginState.LoggingIn).ConfigureAwait(false);
                return;
            }
            catch (OnBoardingOtpException)
            {
                try
                {
                    LoginData.OnBoardingOtpSeed = InitializeOnBoardingOtpSeed();
                    ForgetPinUnlessCached(action, certificate);
                    await FinishAsync(LoginState.OnBoardingOtp).ConfigureAwait(false);
                    return;
                }
                catch (ErrorMessageException ex)
                {
                    errorMessage = ex.ErrorMessage;
                }
            }
            catch (IOErrorMessageException ioe) when (AutoLoginOngoing)
            {
                action.ErrorMessage = ioe.ErrorMessage;
                action.AutoLoginOngoing = true;
                await RequestNewInputAsync(action, true).ConfigureAwait(false);
                throw;
            }
            catch (ErrorMessageException e)
            {
                errorMessage = e.ErrorMessage;
            }
            ForgetPinUnlessCached(action, certificate);
        }

        action.ErrorMessage = errorMessage;
        await RequestNewInputAsync(action).ConfigureAwait(false);
    }

    /// <summary>
    /// Without a PIN the PIN prompt is shown; a wrong one shows it again with the error.
    /// </summary>
    private static bool TryUnlock(CertificateLoginAction action, SecureCertificate certificate, out ErrorMessage? errorMessage)
    {
        errorMessage = null;
        if (action.Pin != null)
        {
            try
            {
                certificate.Unlock(action.Pin);
                return true;
            }
            catch (CryptographicException e)
            {
                errorMessage = new ErrorMessage(e.Message);
            }
        }

        action.Pin = null;
        action.ShowPinUi = true;
        return false;
    }

    private static void ForgetPinUnlessCached(CertificateLoginAction action, SecureCertificate certificate)
    {
        if (!action.UsePinCaching)
        {
            certificate.RemoveCertificatePin();
        }
    }
}
