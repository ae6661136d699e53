using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler;

/// <summary>
/// Finishes a sign-in the controller accepted only with a second factor for this device. The
/// action shows the seed from LoginData; the answer (a code, a push approval, or a FIDO2
/// authenticator unlocked by the given PIN) goes to the controller, which then gives the
/// on-boarding cookie and the claims token. Going back, or a sign-in that expired meanwhile, ends
/// in the Login state.
/// </summary>
public class ConnectOnBoardingOtpLoginHandler : LoginHandler<OnboardingOtpLoginAction>
{
    private readonly ControllerLoginApi _loginApi;
    private readonly LoginData _loginData;
    private readonly Fido2Handler _fido2Handler;
    private bool _canceled;

    public ConnectOnBoardingOtpLoginHandler(IActionCenter actionCenter, ControllerLoginApi loginApi, LoginData loginData,
        Fido2Handler fido2Handler)
        : base(actionCenter)
    {
        _loginApi = loginApi;
        _loginData = loginData;
        _fido2Handler = fido2Handler;
    }

    /// <summary>
    /// The second factor always needs the user.
    /// </summary>
    protected override bool CanAutoLogin(bool allowAutoLogin) => false;

    protected override Task DefaultActionDataAsync(OnboardingOtpLoginAction action)
    {
        var seed = _loginData.OnBoardingOtpSeed;
        action.Seed = seed;
        action.Message = seed switch
        {
            RadiusChallenge radius when !string.IsNullOrEmpty(radius.ResponseMessage) => radius.ResponseMessage,
            _ when !string.IsNullOrEmpty(_loginData.OnBoardingOtpMessage) => _loginData.OnBoardingOtpMessage,
            PushOtp => DisplayMessages.DefaultOnBoardingOtpPushMessage,
            _ => DisplayMessages.DefaultOnBoardingOtpMessage
        };
        return Task.CompletedTask;
    }

    protected override async Task HandleCancelAsync(OnboardingOtpLoginAction action)
    {
        _canceled = true;
        await FinishAsync(LoginState.Login).ConfigureAwait(false);
    }

    protected override void RemoveErrorMessages(OnboardingOtpLoginAction action)
    {
    }

    protected override async Task HandleInputAsync(OnboardingOtpLoginAction action)
    {
        var otp = action.Otp;
        action.Otp = null;
        try
        {
            if (action.Seed is FIDO2Otp fido2)
            {
                otp = await _fido2Handler.AuthenticateAsync(fido2, otp).ConfigureAwait(false);
            }
            else if (action.Seed is not PushOtp && string.IsNullOrEmpty(otp))
            {
                throw new ErrorMessageException(DisplayMessages.InvalidOtp);
            }

            await _loginApi.LoginWithOnBoardingOtpAsync(_loginData, otp ?? "", () => _canceled).ConfigureAwait(false);
            await FinishAsync(LoginState.LoggingIn).ConfigureAwait(false);
            return;
        }
        catch (OnBoardingLoginException)
        {
            Log.Info("The sign-in expired during on-boarding; signing in again.");
            await FinishAsync(new LoginHandlerResult(LoginState.Login, new ErrorMessage(DisplayMessages.OnBoardingLoginFailed)))
                .ConfigureAwait(false);
            return;
        }
        catch (RadiusReinitializeException e)
        {
            // The challenge's state is spent: a new challenge replaces it.
            action.ErrorMessage = new ErrorMessage(e.ExtraMessage ?? DisplayMessages.RadiusReEnter);
            try
            {
                _loginData.OnBoardingOtpSeed = _loginApi.InitializeOnBoardingOtpSeed();
                await DefaultActionDataAsync(action).ConfigureAwait(false);
            }
            catch (ErrorMessageException ex)
            {
                action.ErrorMessage = ex.ErrorMessage;
            }
        }
        catch (ErrorMessageException e)
        {
            action.ErrorMessage = e.ErrorMessage;
        }

        // Going back while the answer was checked ends the handler, also when the back came
        // before this processing began.
        if (_canceled)
        {
            await FinishAsync(LoginState.Login).ConfigureAwait(false);
            return;
        }
        await RequestNewInputAsync(action).ConfigureAwait(false);
    }
}
