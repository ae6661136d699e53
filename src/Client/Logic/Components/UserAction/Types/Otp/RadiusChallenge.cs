/*
 * A RADIUS challenge seed: its State goes into the OTP request, and once the challenge is spent, a
 * new one replaces it.
 */
namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class RadiusChallenge : OtpSeedWithTimeout
{
    public RadiusChallenge(string responseMessage, string state, int timeout, string inputType) : base(timeout)
    {
        ResponseMessage = responseMessage;
        State = state;
        InputType = inputType;
    }

    public string ResponseMessage { get; }
    /// <summary>
    /// A null state makes the request read as carrying no RADIUS challenge.
    /// </summary>
    public string? State { get; }
    public string InputType { get; }
}
