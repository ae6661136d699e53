/*
 * A FIDO2 seed: the OTP check passes it and the entered code to the authenticator, then validates
 * the authenticator's answer.
 */
namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class FIDO2Otp : IOtpSeed
{
    public FIDO2Otp(string challenge, bool isRegistrationFlow)
    {
        Challenge = challenge;
        IsRegistrationFlow = isRegistrationFlow;
    }

    public string Challenge { get; }
    public bool IsRegistrationFlow { get; }
}
