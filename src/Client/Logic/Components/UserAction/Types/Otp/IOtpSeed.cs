namespace Shared.Client.Logic.Components.UserAction.Types.Otp;

public interface IOtpSeed
{
}
