namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class TokenRenewal
{
    public TokenRenewal(string id, int timeLeft)
    {
    }
}
