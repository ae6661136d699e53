/*
 * A push seed: the OTP check accepts an empty code, and SendPassword goes into the request.
 */
namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class PushOtp : OtpSeedWithTimeout
{
    public PushOtp(bool sendPassword, int timeout) : base(timeout)
    {
        SendPassword = sendPassword;
    }

    public bool SendPassword { get; }
}
