namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

/// <summary>
/// What the controller answered to an OTP initialisation; the implementing type says which kind
/// of OTP is asked for.
/// </summary>
public interface IOtpSeed
{
}
