namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

/// <summary>
/// An OTP answer for a remedy. What the request needs besides the code comes from the seed the
/// controller gave: the RADIUS state, push and FIDO2, and the extra timeout.
/// </summary>
public class OtpRequestInformation
{
    public OtpRequestInformation(RemedyProperties remedyProperties, IOtpSeed? seed, string? otp = null)
    {
        RemedyProperties = remedyProperties;
        Otp = otp;
        State = (seed as RadiusChallenge)?.State;
        SendPassword = seed is PushOtp { SendPassword: true };
        Push = seed is PushOtp;
        FIDO2 = seed is FIDO2Otp;
        Timeout = (seed as OtpSeedWithTimeout)?.Timeout ?? 0;
    }

    public RemedyProperties RemedyProperties { get; }
    public string? Otp { get; set; }
    public string? State { get; }
    public bool SendPassword { get; }
    public bool Push { get; }
    public bool FIDO2 { get; }
    public int Timeout { get; }

    /// <summary>
    /// Leaves the code out.
    /// </summary>
    public override string ToString()
    {
        return $"{RemedyProperties}, Push: {Push}, FIDO2: {FIDO2}, Radius: {State != null}, Timeout: {Timeout}";
    }
}
