namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public class NoSeed : IOtpSeed
{
    public NoSeed(string inputType)
    {
    }
}
