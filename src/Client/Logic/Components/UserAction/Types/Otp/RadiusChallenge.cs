namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class RadiusChallenge : OtpSeedWithTimeout
{
    public RadiusChallenge(string responseMessage, string state, int timeout, string inputType)
    {
        State = state;
    }

    public string? State { get; }
}
