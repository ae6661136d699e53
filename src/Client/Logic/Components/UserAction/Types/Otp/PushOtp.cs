namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class PushOtp : OtpSeedWithTimeout
{
    public PushOtp(bool sendPassword, int timeout)
    {
        SendPassword = sendPassword;
    }

    public bool SendPassword { get; }
}
