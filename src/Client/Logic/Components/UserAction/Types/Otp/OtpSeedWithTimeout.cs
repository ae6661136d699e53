namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public abstract class OtpSeedWithTimeout : IOtpSeed
{
    protected OtpSeedWithTimeout(int timeout)
    {
        Timeout = timeout;
    }

    /// <summary>
    /// Extra seconds the controller may take to answer the OTP request.
    /// </summary>
    public int Timeout { get; }
}
