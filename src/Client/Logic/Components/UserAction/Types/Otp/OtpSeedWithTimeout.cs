namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public abstract class OtpSeedWithTimeout : IOtpSeed
{
    public int Timeout { get; }
}
