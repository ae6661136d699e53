namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class OtpRequestInformation
{
    public RemedyProperties RemedyProperties { get; }
    public string? Otp { get; set; }
    public string? State { get; }
    public bool SendPassword { get; }
    public bool Push { get; }
    public bool FIDO2 { get; }
    public int Timeout { get; }
}
