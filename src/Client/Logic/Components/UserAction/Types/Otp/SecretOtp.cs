namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

/// <summary>
/// A new TOTP secret for the user to enrol, with its QR code and otpauth URL.
/// </summary>
public class SecretOtp : IOtpSeed
{
    public SecretOtp(string secret, string barcode, string otpAuthUrl, string inputType)
    {
        Secret = secret;
        Barcode = barcode;
        OtpAuthUrl = otpAuthUrl;
        InputType = inputType;
    }

    public string Secret { get; }
    public string Barcode { get; }
    public string OtpAuthUrl { get; }
    public string InputType { get; }
}
