/*
 * Names the stages of a login, from Setup to OnBoardingOtp.
 */
namespace Shared.Client.Logic.Components.Login;

public enum LoginState
{
    Setup,
    Login,
    NeedsProcessing,
    LoggingIn,
    OnBoardingOtp
}
